<?xml version="1.0" encoding="utf-8"?>
<!-- One data object's page: description, inheritance and interfaces. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="res:module.xslt"/>
	<xsl:param name="dataobjectname"/>
	<xsl:param name="librarynodename"/>
	<xsl:variable name="dataobject" select="/root/library[@name=$librarynodename]/structures/dataobject[@name=concat($ns, '.', $dataobjectname)]"/>

	<xsl:template match="/">
		<xsl:for-each select="$dataobject">
			<xsl:call-template name="page">
				<xsl:with-param name="heading" select="concat('Data object ', @shortname)"/>
			</xsl:call-template>
		</xsl:for-each>
	</xsl:template>

	<xsl:template match="dataobject">
		<p class="ns">Namespace <xsl:value-of select="@namespace"/></p>
		<p><xsl:value-of select="doatt"/></p>
		<xsl:apply-templates select="summary"/>
		<h3>Inheritance</h3>
		<xsl:apply-templates select="hiearchy/div"/>
		<h3>Interfaces</h3>
		<ul>
			<xsl:for-each select="interfaces/member">
				<li><xsl:value-of select="@name"/></li>
			</xsl:for-each>
		</ul>
	</xsl:template>

	<xsl:template match="dataobject" mode="members">
		<xsl:apply-templates select="constructors|methods|properties|fields|events"/>
	</xsl:template>

	<xsl:template match="hiearchy//div"><div class="tree"><xsl:apply-templates/></div></xsl:template>
	<xsl:template match="hiearchy//a"><a href="{@href}"><xsl:value-of select="."/></a></xsl:template>
	<xsl:template match="hiearchy//span"><b><xsl:value-of select="."/></b></xsl:template>
</xsl:stylesheet>
