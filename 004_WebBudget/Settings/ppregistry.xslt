<?xml version="1.0" encoding="utf-8"?>
<!-- Реестр платежных поручений (PrintReestr.aspx): документы ответа web_eod_save_sample_2_repxml (ROOT/PP) таблицей. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="windows-1251"/>
  <xsl:param name="file"/>
  <xsl:template match="/">
    <html>
      <head><title>Реестр платежных поручений <xsl:value-of select="$file"/></title></head>
      <body>
        <table border="1">
          <tr><th>Номер</th><th>Дата</th><th>Плательщик</th><th>Получатель</th><th>Назначение платежа</th><th>Сумма</th></tr>
          <xsl:for-each select="ROOT/PP">
            <tr><td><xsl:value-of select="@NUMBER"/></td><td><xsl:value-of select="@DATE"/></td><td><xsl:value-of select="@PLAT"/></td><td><xsl:value-of select="@POL"/></td><td><xsl:value-of select="@NOTE"/></td><td><xsl:value-of select="@SUMMA"/></td></tr>
          </xsl:for-each>
          <tr><td colspan="5">Итого документов: <xsl:value-of select="count(ROOT/PP)"/></td><td><xsl:value-of select="format-number(sum(ROOT/PP/@SUMMA), '0.00')"/></td></tr>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
