<?xml version="1.0" encoding="utf-8"?>
<!-- One module's page: description, attributes and ports. Also holds what the other pages share. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:param name="ns"/>
	<xsl:param name="modulename"/>
	<xsl:param name="libraryname"/>
	<xsl:param name="title" select="'Fennonia module documentation'"/>
	<xsl:param name="prefix"/>
	<xsl:variable name="module" select="/root/library[@name=$libraryname]/modules/module[@name=concat($ns, '.', $modulename)]"/>

	<xsl:template match="/">
		<xsl:for-each select="$module">
			<xsl:call-template name="page">
				<xsl:with-param name="heading" select="concat('Module ', @shortname)"/>
			</xsl:call-template>
		</xsl:for-each>
	</xsl:template>

	<!-- the page around the current module or data object; its body is what the templates make of it -->
	<xsl:template name="page">
		<xsl:param name="heading"/>
		<html>
			<head>
				<title><xsl:value-of select="concat($title, ' - ', $heading)"/></title>
				<link rel="stylesheet" type="text/css" href="index.css"/>
			</head>
			<body>
				<div class="header"><xsl:value-of select="$title"/></div>
				<p class="nav">
					<a href="index-{$libraryname}.html">Library <xsl:value-of select="$libraryname"/></a>
					<xsl:text> | </xsl:text><a href="{@name}.html">Description</a>
					<xsl:if test="self::module"><xsl:text> | </xsl:text><a href="{@name}-dialog.html">Settings</a></xsl:if>
					<xsl:text> | </xsl:text><a href="{@name}-members.html">Members</a>
				</p>
				<h1><xsl:value-of select="$heading"/></h1>
				<xsl:apply-templates select="."/>
			</body>
		</html>
	</xsl:template>

	<xsl:template match="module">
		<p class="ns">Namespace <xsl:value-of select="@namespace"/></p>
		<xsl:if test="@icon"><p><img src="{$prefix}{@icon}" alt="icon"/></p></xsl:if>
		<xsl:apply-templates select="summary"/>
		<table>
			<xsl:for-each select="modatt">
				<tr><th><xsl:value-of select="@name"/></th><td><xsl:value-of select="."/></td></tr>
			</xsl:for-each>
		</table>
		<h3>Ports</h3>
		<table class="list">
			<tr><th>Port</th><th>Type</th><th>Description</th></tr>
			<xsl:for-each select="ports/port">
				<tr><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="@type"/></td><td><xsl:value-of select="."/></td></tr>
			</xsl:for-each>
		</table>
	</xsl:template>

	<!-- the settings a module shows in its dialog: properties with a Description and InvokeSetup -->
	<xsl:template match="module" mode="dialog">
		<h3>Properties</h3>
		<xsl:if test="not(guiproperties)"><p>None.</p></xsl:if>
		<xsl:for-each select="guiproperties">
			<table class="list">
				<tr><th>Property</th><th>Description</th></tr>
				<xsl:for-each select="property">
					<tr><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="."/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:for-each>
		<xsl:for-each select="methods/member">
			<h4><xsl:value-of select="@name"/></h4>
			<xsl:apply-templates select="summary"/>
		</xsl:for-each>
	</xsl:template>

	<xsl:template match="module" mode="members">
		<xsl:apply-templates select="events"/>
	</xsl:template>

	<!-- a section of members: methods, constructors, properties, fields or events -->
	<xsl:template match="methods|constructors|properties|fields|events">
		<h3><xsl:value-of select="normalize-space(concat(@right, ' ', local-name()))"/></h3>
		<xsl:if test="not(member)"><p>None.</p></xsl:if>
		<xsl:if test="member"><table class="list">
			<xsl:for-each select="member">
				<tr>
					<td class="sig">
						<xsl:value-of select="normalize-space(concat(@static, ' ', @abstract, ' ', @virtual, ' ', @returns, @type))"/><xsl:text> </xsl:text>
						<b><xsl:value-of select="@shortname"/></b>
						<xsl:if test="parameters">(<xsl:apply-templates select="parameters/parameter"/>)</xsl:if>
						<xsl:if test="@get or @set"> { <xsl:value-of select="normalize-space(concat(@get, ' ', @set))"/> }</xsl:if>
					</td>
					<td><xsl:apply-templates select="summary"/><xsl:apply-templates select="param|returns|value"/></td>
				</tr>
			</xsl:for-each>
		</table></xsl:if>
	</xsl:template>

	<xsl:template match="parameter"><xsl:if test="position() &gt; 1">, </xsl:if><xsl:value-of select="normalize-space(concat(@modifier, ' ', @type, ' ', @name))"/></xsl:template>

	<!-- documentation comments -->
	<xsl:template match="summary|remarks"><div class="summary"><xsl:apply-templates/></div></xsl:template>
	<xsl:template match="param"><div class="param"><i><xsl:value-of select="@name"/></i>: <xsl:apply-templates/></div></xsl:template>
	<xsl:template match="returns|value"><div class="param"><i><xsl:value-of select="local-name()"/></i>: <xsl:apply-templates/></div></xsl:template>
	<xsl:template match="para"><p><xsl:apply-templates/></p></xsl:template>
	<xsl:template match="c|code"><code><xsl:apply-templates/></code></xsl:template>
	<xsl:template match="see|seealso"><code><xsl:value-of select="substring-after(@cref, ':')"/><xsl:value-of select="@langword"/></code></xsl:template>
	<xsl:template match="paramref|typeparamref"><i><xsl:value-of select="@name"/></i></xsl:template>
	<xsl:template match="img"><img src="{@src}"/></xsl:template>
</xsl:stylesheet>
