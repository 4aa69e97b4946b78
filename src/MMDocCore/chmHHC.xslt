<?xml version="1.0" encoding="utf-8"?>
<!-- Table of contents of the CHM (toc.hhc): libraries, their modules and data objects, and their pages. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:template match="/">
		<html>
			<body>
				<ul>
					<xsl:for-each select="/root/library">
						<li><xsl:call-template name="entry"><xsl:with-param name="name" select="@name"/><xsl:with-param name="local" select="concat('index-', @name, '.html')"/></xsl:call-template>
							<ul>
								<xsl:for-each select="modules/module">
									<li><xsl:call-template name="entry"><xsl:with-param name="name" select="@shortname"/><xsl:with-param name="local" select="concat(@name, '.html')"/></xsl:call-template>
										<ul>
											<li><xsl:call-template name="entry"><xsl:with-param name="name" select="'Settings'"/><xsl:with-param name="local" select="concat(@name, '-dialog.html')"/></xsl:call-template></li>
											<li><xsl:call-template name="entry"><xsl:with-param name="name" select="'Members'"/><xsl:with-param name="local" select="concat(@name, '-members.html')"/></xsl:call-template></li>
										</ul>
									</li>
								</xsl:for-each>
								<xsl:for-each select="structures/dataobject">
									<li><xsl:call-template name="entry"><xsl:with-param name="name" select="@shortname"/><xsl:with-param name="local" select="concat(@name, '.html')"/></xsl:call-template>
										<ul>
											<li><xsl:call-template name="entry"><xsl:with-param name="name" select="'Members'"/><xsl:with-param name="local" select="concat(@name, '-members.html')"/></xsl:call-template></li>
										</ul>
									</li>
								</xsl:for-each>
							</ul>
						</li>
					</xsl:for-each>
				</ul>
			</body>
		</html>
	</xsl:template>

	<xsl:template name="entry">
		<xsl:param name="name"/>
		<xsl:param name="local"/>
		<object type="text/sitemap"><param name="Name" value="{$name}"/><param name="Local" value="{$local}"/></object>
	</xsl:template>
</xsl:stylesheet>
