<?xml version="1.0" encoding="utf-8"?>
<!-- Index of the CHM (index.hhk): every module and data object by name. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:template match="/">
		<html>
			<body>
				<ul>
					<xsl:for-each select="/root/library/modules/module | /root/library/structures/dataobject">
						<xsl:sort select="@shortname"/>
						<li><object type="text/sitemap"><param name="Name" value="{@shortname}"/><param name="Local" value="{@name}.html"/></object></li>
					</xsl:for-each>
				</ul>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
