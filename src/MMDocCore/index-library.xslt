<?xml version="1.0" encoding="utf-8"?>
<!-- A library's contents: its attributes, its modules with their ports, and its data objects. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="res:module.xslt"/>

	<xsl:template match="/">
		<xsl:for-each select="/root/library[@name=$libraryname]">
			<html>
				<head>
					<title><xsl:value-of select="concat($title, ' - ', @name)"/></title>
					<link rel="stylesheet" type="text/css" href="index.css"/>
				</head>
				<body>
					<div class="header"><xsl:value-of select="$title"/></div>
					<xsl:if test="count(/root/library) &gt; 1"><p class="nav"><a href="index.html">Libraries</a></p></xsl:if>
					<xsl:apply-templates select="."/>
				</body>
			</html>
		</xsl:for-each>
	</xsl:template>

	<xsl:template match="library">
		<h1 id="{@name}">Library <xsl:value-of select="@name"/></h1>
		<table>
			<xsl:for-each select="libatt">
				<tr><th><xsl:value-of select="@name"/></th><td><xsl:value-of select="."/></td></tr>
			</xsl:for-each>
		</table>
		<h2>Modules</h2>
		<table class="list">
			<tr><th>Module</th><th>Type of module</th><th>Description</th><th>In ports</th><th>Out ports</th></tr>
			<xsl:for-each select="modules/module">
				<tr>
					<td><a><xsl:call-template name="href"/><xsl:value-of select="@shortname"/></a></td>
					<td><xsl:value-of select="modatt[@name='Type of module']"/></td>
					<td><xsl:value-of select="modatt[@name='Description']"/></td>
					<td><xsl:for-each select="ports/port[@type='in']"><xsl:if test="position() &gt; 1">, </xsl:if><xsl:value-of select="@name"/></xsl:for-each></td>
					<td><xsl:for-each select="ports/port[@type='out']"><xsl:if test="position() &gt; 1">, </xsl:if><xsl:value-of select="@name"/></xsl:for-each></td>
				</tr>
			</xsl:for-each>
		</table>
		<h2>Data objects</h2>
		<table class="list">
			<tr><th>Data object</th><th>Description</th></tr>
			<xsl:for-each select="structures/dataobject">
				<tr><td><a><xsl:call-template name="href"/><xsl:value-of select="@shortname"/></a></td><td><xsl:value-of select="doatt"/></td></tr>
			</xsl:for-each>
		</table>
	</xsl:template>

	<!-- where the current module or data object is described -->
	<xsl:template name="href"><xsl:attribute name="href"><xsl:value-of select="concat(@name, '.html')"/></xsl:attribute></xsl:template>
</xsl:stylesheet>
