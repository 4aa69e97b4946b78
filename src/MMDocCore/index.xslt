<?xml version="1.0" encoding="utf-8"?>
<!-- The list of the documented libraries and their modules. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:param name="title" select="'Fennonia module documentation'"/>

	<xsl:template match="/">
		<html>
			<head>
				<title><xsl:value-of select="$title"/></title>
				<link rel="stylesheet" type="text/css" href="index.css"/>
			</head>
			<body>
				<div class="header"><xsl:value-of select="$title"/></div>
				<h1>Libraries</h1>
				<table class="list">
					<tr><th>Library</th><th>Modules</th><th>Data objects</th></tr>
					<xsl:for-each select="/root/library">
						<tr>
							<td><a href="index-{@name}.html"><xsl:value-of select="@name"/></a></td>
							<td><xsl:for-each select="modules/module"><xsl:if test="position() &gt; 1">, </xsl:if><a href="{@name}.html"><xsl:value-of select="@shortname"/></a></xsl:for-each></td>
							<td><xsl:for-each select="structures/dataobject"><xsl:if test="position() &gt; 1">, </xsl:if><a href="{@name}.html"><xsl:value-of select="@shortname"/></a></xsl:for-each></td>
						</tr>
					</xsl:for-each>
				</table>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
