<?xml version="1.0" encoding="utf-8"?>
<!-- All libraries in one page (for printing and MHT): each library's contents, then every module and data object. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="res:index-library.xslt"/>
	<xsl:import href="res:dataobject.xslt"/>

	<xsl:template match="/">
		<html>
			<head>
				<title><xsl:value-of select="$title"/></title>
				<link rel="stylesheet" type="text/css" href="{$prefix}index-print.css"/>
			</head>
			<body>
				<div class="header"><xsl:value-of select="$title"/></div>
				<xsl:for-each select="/root/library">
					<xsl:apply-templates select="."/>
					<xsl:for-each select="modules/module">
						<h2 id="{@name}">Module <xsl:value-of select="@shortname"/></h2>
						<xsl:apply-templates select="."/>
						<xsl:apply-templates select="." mode="dialog"/>
						<xsl:apply-templates select="." mode="members"/>
					</xsl:for-each>
					<xsl:for-each select="structures/dataobject">
						<h2 id="{@name}">Data object <xsl:value-of select="@shortname"/></h2>
						<xsl:apply-templates select="."/>
						<xsl:apply-templates select="." mode="members"/>
					</xsl:for-each>
				</xsl:for-each>
			</body>
		</html>
	</xsl:template>

	<xsl:template name="href"><xsl:attribute name="href"><xsl:value-of select="concat('#', @name)"/></xsl:attribute></xsl:template>
	<xsl:template match="hiearchy//a"><a href="#{substring-before(@href, '.html')}"><xsl:value-of select="."/></a></xsl:template>
</xsl:stylesheet>
