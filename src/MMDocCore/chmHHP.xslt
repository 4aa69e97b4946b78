<?xml version="1.0" encoding="utf-8"?>
<!-- Project of the HTML Help compiler (project.hhp): the CHM beside the page folder, its contents, index and pages. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:param name="outfile"/>
	<xsl:template match="/">
		<xsl:text>[OPTIONS]
Compatibility=1.1 or later
Compiled file=../</xsl:text><xsl:value-of select="$outfile"/><xsl:text>.chm
Contents file=toc.hhc
Index file=index.hhk
Default topic=index.html
Title=</xsl:text><xsl:for-each select="/root/library"><xsl:value-of select="concat(@name, ' ')"/></xsl:for-each><xsl:text>
Language=0x409 English (United States)

[FILES]
index.html
</xsl:text>
		<xsl:for-each select="/root/library">
			<xsl:value-of select="concat('index-', @name, '.html&#10;')"/>
			<xsl:for-each select="modules/module">
				<xsl:value-of select="concat(@name, '.html&#10;', @name, '-dialog.html&#10;', @name, '-members.html&#10;')"/>
			</xsl:for-each>
			<xsl:for-each select="structures/dataobject">
				<xsl:value-of select="concat(@name, '.html&#10;', @name, '-members.html&#10;')"/>
			</xsl:for-each>
		</xsl:for-each>
	</xsl:template>
</xsl:stylesheet>
