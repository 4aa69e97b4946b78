<?xml version="1.0" encoding="utf-8"?>
<!-- One data object's members: constructors, methods, properties, fields and events. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="res:dataobject.xslt"/>

	<xsl:template match="/">
		<xsl:for-each select="$dataobject">
			<xsl:call-template name="page">
				<xsl:with-param name="heading" select="concat('Members of ', @shortname)"/>
			</xsl:call-template>
		</xsl:for-each>
	</xsl:template>

	<xsl:template match="dataobject"><xsl:apply-templates select="." mode="members"/></xsl:template>
</xsl:stylesheet>
