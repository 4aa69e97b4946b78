<?xml version="1.0" encoding="utf-8"?>
<!-- All libraries in one page for Word (DOC, RTF): the linear page, its links local to the page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="res:linearHTML.xslt"/>
</xsl:stylesheet>
