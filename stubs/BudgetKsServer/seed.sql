-- Stand-in for the Budget-KS SQL Server database: the seed that BudgetKsServer loads at start
-- into a fresh SQLite database (nothing is kept between runs).
--
-- How to add a table: write plain SQLite between GO lines, a CREATE TABLE and its INSERTs, with the
--   column names the code reads and SQL Server's type names (int, bigint, smallint, tinyint, bit,
--   decimal(p,s), money, float, real, datetime, nvarchar(n), varchar(n), ntext, varbinary(n),
--   uniqueidentifier): the server answers each column in the TDS type of its declared type.
--   Write datetimes as 'YYYY-MM-DD HH:MM:SS', uniqueidentifiers as lower-case text, bits as 0/1.
--   An INTEGER PRIMARY KEY column numbers new rows by itself (like IDENTITY; SCOPE_IDENTITY() works).
--   Text compares case-sensitively unless the column says COLLATE NOCASE (ASCII only).
-- How to add a procedure: a block of its own, between GO lines:
--     CREATE PROCEDURE name @a int, @b nvarchar(50) = NULL, @c int OUTPUT AS
--     <statements that SQLite can run after the server's rewrites, using @a @b @c>
--   Statements may be SELECT/INSERT/UPDATE/DELETE, DECLARE @v type [= expr], SET @v = expr,
--   SELECT @v = expr FROM ..., EXEC other_procedure ..., RETURN expr. No IF/WHILE: keep bodies straight.
--   The call's parameters are bound by name; OUTPUT parameters are answered with their last value,
--   RETURN gives the return value (0 when none).
-- The licence procedures of master (xp_checkkey01, xp_logindbconnect, xp_logindbdisconnect) are
-- refused by the server and are never to be added here.

-- SQL Server logins (SQL Server authentication) that the stand-in signs in.
CREATE TABLE stub_logins (name nvarchar(128) PRIMARY KEY, password nvarchar(128) NOT NULL);
INSERT INTO stub_logins VALUES ('budget', 'budget');
INSERT INTO stub_logins VALUES ('admin', 'admin');
GO

-- Sign-in (issue 6): the users of the database, their settings and the database version that
-- WebBudget.UserID reads after signing in with the user's own login (web_get_user_info), and the
-- password/client-info check that LoginManager calls through RegistrationAdapter.AdminCheckPwl
-- (admin_check_pwl). The logins themselves are stub_logins (budget/budget, admin/admin).

-- Database users: uid is what the pages put into "select gid from sysusers where uid=..".
CREATE TABLE sysusers (uid int PRIMARY KEY, gid int NOT NULL, name nvarchar(128) NOT NULL COLLATE NOCASE);
INSERT INTO sysusers VALUES (1, 0, 'dbo');
INSERT INTO sysusers VALUES (5, 0, 'budget');
INSERT INTO sysusers VALUES (6, 0, 'admin');
GO

-- Per-user settings of the web client: adm 1 = administrator of the complex; control_panel_type
-- 0 = pda.ControlPanel.aspx, otherwise pda.ControlPanel1.aspx.
CREATE TABLE web_user_info (uid int PRIMARY KEY, adm int NOT NULL, control_panel_type int NOT NULL);
INSERT INTO web_user_info VALUES (5, 0, 0);
INSERT INTO web_user_info VALUES (6, 1, 0);
GO

-- Version of the Budget-KS database; LoginManager accepts a database whose major.minor is 13.1.
CREATE TABLE db_version (version varchar(20) NOT NULL);
INSERT INTO db_version VALUES ('13.1.1.6515');
GO

-- The signed-in user: uid, adm, control_panel_type, db_version (no row: not a user of the database).
CREATE PROCEDURE web_get_user_info @cLogin nvarchar(128) AS
SELECT u.uid AS uid, i.adm AS adm, i.control_panel_type AS control_panel_type,
  (SELECT version FROM db_version) AS db_version
FROM sysusers u LEFT JOIN web_user_info i ON i.uid = u.uid
WHERE u.name = @cLogin
GO

-- Password and client-info check: @nMode 1 client info on sign-in (@cParam1 = login),
-- 2 change password (@cParam1 old, @cParam2 new), 3 password expiry, 6 days until expiry.
-- Answers result (negative = refused, message shown) and message; the stand-in keeps passwords
-- unexpired and unchanged.
CREATE PROCEDURE admin_check_pwl @nMode int, @cParam1 varchar(128) = NULL, @cParam2 varchar(128) = NULL AS
SELECT 0 AS result, '' AS message
GO

-- Printing pages of DocumentPrinting (issue 11): izm_dog, rasshifr_dog, lim_bo, izm_lim_bo.
-- Object properties read by dbo.get_val(object, property, user): the print procedure of a
-- document class (PRINT_SELECT_RECORDS_SQL, "[m.TempTable]" stands for the #table of the selected
-- links), the footer template (NASTR_XL_FOOTER) and the signers' settings.
CREATE TABLE print_obj_props (obj varchar(100) NOT NULL COLLATE NOCASE, prop varchar(100) NOT NULL COLLATE NOCASE, value nvarchar(4000));
INSERT INTO print_obj_props VALUES ('DOCUMENTS_IZM_DOG', 'PRINT_SELECT_RECORDS_SQL', 'exec print_bo_contracts ''[m.TempTable]''');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_IZM_DOG', 'NASTR_XL_FOOTER', 'Исполнитель USER_DOL USER_FIO, тел. USER_PHONE');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_RASSHIFR_DOG', 'PRINT_SELECT_RECORDS_SQL', 'print_bo_contracts ''[m.TempTable]''');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_RASSHIFR_DOG', 'NASTR_XL_FOOTER', 'Главный бухгалтер BUH_FIO');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_LIM_BO', 'PRINT_SELECT_RECORDS_SQL', 'print_lim_bo ''[m.TempTable]''');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_LIM_BO', 'NASTR_XL_FOOTER', 'Руководитель BOSS_FIO');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_IZM_LIM_BO', 'PRINT_SELECT_RECORDS_SQL', 'print_lim_bo ''[m.TempTable]''');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_IZM_LIM_BO', 'NASTR_XL_FOOTER', 'Руководитель BOSS_FIO');
INSERT INTO print_obj_props VALUES ('NASTR_REPORT_USER_MAKER', 'CHAR_VALUE', 'Петрова А.С.');
INSERT INTO print_obj_props VALUES ('NASTR_REPORT_USER_DOL', 'CHAR_VALUE', 'бухгалтер');
INSERT INTO print_obj_props VALUES ('NASTR_REPORT_USER_PHONE', 'CHAR_VALUE', '22-33-44');
INSERT INTO print_obj_props VALUES ('NASTR_REPORT_BUH_NAME', 'CHAR_VALUE', 'Сидорова Е.В.');
INSERT INTO print_obj_props VALUES ('NASTR_REPORT_BOSS_NAME', 'CHAR_VALUE', 'Кузнецов И.И.');
GO

-- A function of the seed: CREATE FUNCTION name @a type, .. AS SELECT expr; the stand-in puts its
-- SELECT in place of each call, with the call's arguments for the parameters.
CREATE FUNCTION get_val @obj varchar(100), @prop varchar(100), @users int = NULL AS
SELECT value FROM print_obj_props WHERE obj = @obj AND prop = @prop
GO

-- Requisites of the institution (G_EOD_PREPARE_TABLES mode 6): name, inn, code_orfk.
CREATE TABLE print_rekv (name nvarchar(200), inn varchar(12), code_orfk varchar(10));
INSERT INTO print_rekv VALUES ('Отдел образования', '7701234567', '0101');
GO

CREATE PROCEDURE G_EOD_PREPARE_TABLES @nMode int, @nParam int = 0 AS
SELECT name, inn, code_orfk FROM print_rekv WHERE @nMode = 6
GO

-- Budget obligations on contracts (izm_dog, rasshifr_dog): one row a document link.
CREATE TABLE print_bo_contracts (link int PRIMARY KEY, number varchar(20), date datetime, corr_name nvarchar(200), code varchar(20),
  dt_list datetime, num_list varchar(20), period datetime, period1 datetime, note1 nvarchar(200), corr3_name nvarchar(200), ccorr varchar(12),
  conditions nvarchar(100), sum_list money, summa money, basis nvarchar(200), on_bal int,
  cdep varchar(3), cdiv varchar(4), ctgt varchar(7), cexp varchar(3), citem varchar(3), num_bo varchar(20), num_bo1 varchar(20), sum_bo money,
  month_1 money, month_2 money, month_3 money, month_4 money, month_5 money, month_6 money, month_7 money, month_8 money, month_9 money,
  month_10 money, month_11 money, month_12 money);
INSERT INTO print_bo_contracts VALUES (501, '17', '2026-03-10 00:00:00', 'Школа № 5', '03101', '2026-03-01 00:00:00', 'Д-45', '2026-12-31 00:00:00', '2026-06-30 00:00:00',
  'Поставка учебников', 'ООО Книга', '7709876543', 'по факту поставки', 120000, 90000, 'Дополнительное соглашение № 1', 1,
  '075', '0702', '4219900', '001', '310', 'БО-12', 'БО-12/1', 90000, 0, 0, 30000, 0, 0, 30000, 0, 0, 30000, 0, 0, 0);
INSERT INTO print_bo_contracts VALUES (502, '18', '2026-03-11 00:00:00', 'Школа № 7', '03102', '2026-03-02 00:00:00', 'Д-46', '2026-12-31 00:00:00', '2026-06-30 00:00:00',
  'Ремонт кровли', 'ООО Кровля', '7705555555', 'предоплата', 50000, 50000, 'Смета', 1,
  '075', '0702', '4219900', '001', '225', 'БО-13', 'БО-13/1', 50000, 0, 50000, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0);
GO

CREATE PROCEDURE print_bo_contracts @cTable varchar(100) AS
SELECT d.* FROM print_bo_contracts d JOIN @cTable t ON t.link = d.link ORDER BY t.REC_ORDER
GO

-- Limits of budget obligations (lim_bo, izm_lim_bo).
CREATE TABLE print_lim_bo (link int PRIMARY KEY, number varchar(20), date datetime, corr3_name nvarchar(200), caccount3 varchar(20), dep_n nvarchar(200),
  kbk varchar(20), SUMMA3 money);
INSERT INTO print_lim_bo VALUES (601, '3', '2026-02-01 00:00:00', 'Школа № 5', '03101', 'Управление образования', '07507024219900001', 250000);
INSERT INTO print_lim_bo VALUES (602, '4', '2026-02-01 00:00:00', 'Школа № 5', '03101', 'Управление образования', '07507024219900001', NULL);
GO

CREATE PROCEDURE print_lim_bo @cTable varchar(100) AS
SELECT d.* FROM print_lim_bo d JOIN @cTable t ON t.link = d.link ORDER BY t.REC_ORDER
GO

-- izm_lim_bo: the month of a change of limits, an application column of the document
-- (REM1_APP.VALUE under the object COLUMN_DOC_7703078_MONTH) naming a period of S_PERIOD.
CREATE TABLE print_objects (link int PRIMARY KEY, code varchar(100) NOT NULL COLLATE NOCASE);
INSERT INTO print_objects VALUES (7703078, 'COLUMN_DOC_7703078_MONTH');
GO

CREATE FUNCTION OBJ_ID @code varchar(100) AS
SELECT link FROM print_objects WHERE code = @code
GO

CREATE TABLE REM1_APP (OBJECT int NOT NULL, LINK_UP int NOT NULL, VALUE varchar(100));
INSERT INTO REM1_APP VALUES (7703078, 601, '3');
GO

CREATE TABLE S_PERIOD (LINK int PRIMARY KEY, PERIOD nvarchar(20));
INSERT INTO S_PERIOD VALUES (3, 'март');
GO

-- CONVERT(type, value [, style]) of the pages' SQL: the value as it is.
CREATE FUNCTION convert @type varchar(30), @value nvarchar(4000), @style int = NULL AS
SELECT @value
GO

-- SETTINGSWORKPERIOD.aspx (issue 11): the year and period the user works in, all periods or one.
CREATE TABLE rn_view_period (year int NOT NULL, period int NOT NULL, all_periods bit NOT NULL);
INSERT INTO rn_view_period VALUES (2026, 3, 0);
GO

CREATE PROCEDURE RN_GET_VIEW_PERIOD @iYear int OUTPUT, @iPeriod int OUTPUT, @bAllPeriod bit OUTPUT AS
SELECT @iYear = year, @iPeriod = period, @bAllPeriod = all_periods FROM rn_view_period
GO

CREATE PROCEDURE RN_SET_VIEW_PERIOD @iYear int, @iPeriod int, @bAllPeriod bit AS
UPDATE rn_view_period SET year = @iYear, period = @iPeriod, all_periods = @bAllPeriod
GO

-- doc_eod_save.aspx (issue 11): the text of the documents to send (web_eod_form_text over the
-- #table of the selected links); the page writes it to TEMP/<database>/UNLOADS/<@filename>.
CREATE TABLE eod_form_text (link int PRIMARY KEY, doc_code varchar(30) NOT NULL, text nvarchar(4000) NOT NULL);
INSERT INTO eod_form_text VALUES (701, 'DOCUMENTS_BO', 'BO|17|10.03.2026|Школа № 5|90000.00|');
INSERT INTO eod_form_text VALUES (702, 'DOCUMENTS_BO', 'BO|18|11.03.2026|Школа № 7|50000.00|');
GO

CREATE PROCEDURE web_eod_form_text @nMode smallint, @cDocCode varchar(30), @cTable varchar(100), @filename varchar(100) OUTPUT AS
SET @filename = 'EOD_' + @cDocCode + '.txt'
SELECT group_concat(d.text, char(13) || char(10)) AS text FROM eod_form_text d JOIN @cTable t ON t.link = d.link WHERE d.doc_code = @cDocCode
RETURN 0
GO

-- The user's signing key id (none set: the page asks for the password).
CREATE FUNCTION getUserKeyId @nMode int AS
SELECT NULL
GO

-- Platezhka.aspx (issue 11): payment orders (DOCUMENTS_0401002) printed from their print
-- procedure and the print settings of the document class.
INSERT INTO print_obj_props VALUES ('DOCUMENTS_0401002', 'PRINT_SELECT_RECORDS_SQL', 'print_payment_orders ''[m.TempTable]''');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_CODE_PL', '0');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_VALUE_PL', '0');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_VIEW_OPER', '01');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_LONG_YEAR', '1');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_PAD_KOP', '1');
GO

CREATE TABLE print_payment_orders (link int PRIMARY KEY, number varchar(20), date datetime, date_ibank datetime, date_acpt datetime, view_Pl varchar(20),
  paystatus varchar(2), summa money, ccorr1 varchar(12), cppu1 varchar(9), corr_n1 nvarchar(200), caccount1 varchar(20), bank_n1 nvarchar(200), bic1 varchar(9), ks1 varchar(20),
  ccorr2 varchar(12), cppu2 varchar(9), corr_n2 nvarchar(200), caccount2 varchar(20), bank_n2 nvarchar(200), bic2 varchar(9), ks2 varchar(20), line_pl varchar(2),
  paycincome varchar(20), paycate varchar(2), payreason varchar(2), payperiod varchar(10), payincnumb varchar(15), payincdate varchar(10), pay_date datetime, payinctype varchar(2),
  note1 nvarchar(210));
INSERT INTO print_payment_orders VALUES (801, '245', '2026-04-15 00:00:00', NULL, NULL, 'электронно', NULL, 1500.5, '7701234567', '770101001', 'Отдел образования', '40204810000000000001',
  'ГРКЦ ГУ Банка России', '044583001', NULL, '7709876543', '770901001', 'ООО Книга', '40702810400000000002', 'ОАО Банк', '044525225', '30101810400000000225', '6',
  NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'Оплата учебников по договору Д-45 НДС не облагается');
GO

CREATE PROCEDURE print_payment_orders @cTable varchar(100) AS
SELECT d.* FROM print_payment_orders d JOIN @cTable t ON t.link = d.link ORDER BY t.REC_ORDER
GO

-- documentpr14.aspx (issue 11): a payment request printed on the page (DOCUMENTS_PR14); the
-- documents (rem1), their lines with budget codes (rem2, rem3, S_KBK, rem2_app: none here, so
-- the note of budget codes is empty).
INSERT INTO print_obj_props VALUES ('DOCUMENTS_PR14', 'PRINT_SELECT_RECORDS_SQL', 'print_pr14 ''[m.TempTable]''');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_PR14', 'NASTR_LONG_YEAR', '1');
INSERT INTO print_obj_props VALUES ('DOCUMENTS_PR14', 'NASTR_PAD_KOP', '1');
GO

CREATE TABLE rem1 (link int PRIMARY KEY, corr int);
INSERT INTO rem1 VALUES (901, NULL);
GO

CREATE TABLE rem2 (link int PRIMARY KEY, link_up int NOT NULL, summa money);
CREATE TABLE rem3 (link_up int NOT NULL, DEPARTMENT int, DIVISION int, TARGET_ITEM int, EXPEND int, ITEM int, ADD_BK int, INCOME int);
CREATE TABLE S_KBK (LINK int PRIMARY KEY, code varchar(20));
CREATE TABLE rem2_app (link_up int NOT NULL, object int NOT NULL, value nvarchar(200));
GO

CREATE TABLE print_pr14 (link int PRIMARY KEY, number varchar(20), date datetime, summa money, inn varchar(12), cppu varchar(9),
  caccount2 varchar(20), caccount2l varchar(20), bank2_n nvarchar(200), bank2_city nvarchar(100), bank2_bic varchar(9), bank2_ks varchar(20));
INSERT INTO print_pr14 VALUES (901, '14', '2026-05-20 00:00:00', 2750.25, '7701234567', '770101001', NULL, '', 'ОАО Банк', 'Москва', '044525225', '30101810400000000225');
GO

CREATE PROCEDURE print_pr14 @cTable varchar(100) AS
SELECT d.* FROM print_pr14 d JOIN @cTable t ON t.link = d.link ORDER BY t.REC_ORDER
GO

-- Maps.aspx (issue 11): the map of districts (REPORT_SVOD_MAP) and the dictionary of districts it
-- colours; obj answers an object's link, code, name and class. The map's image is a file of the
-- site named by MAP_SERVER; each district is painted in its COLOR (R*65536 + G*256 + B).
CREATE TABLE IF NOT EXISTS s_objects (link int PRIMARY KEY, code varchar(64) NOT NULL);
INSERT INTO s_objects VALUES (9100, 'REPORTS');
INSERT INTO s_objects VALUES (9101, 'REPORT_SVOD_MAP');
INSERT INTO s_objects VALUES (9102, 'DICTIONARY_RAION');
GO

CREATE TABLE map_objects (link int PRIMARY KEY, name nvarchar(200) NOT NULL, link_class int NOT NULL);
INSERT INTO map_objects VALUES (9101, 'Карта районов', 9100);
INSERT INTO map_objects VALUES (9102, 'Районы', 9100);
GO

CREATE PROCEDURE obj @cCode varchar(64) AS
SELECT o.link AS LINK, o.code AS CODE, m.name AS NAME, m.link_class AS LINK_CLASS FROM s_objects o JOIN map_objects m ON m.link = o.link WHERE o.code = @cCode
GO

INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'DICTIONARY', 'DICTIONARY_RAION');
INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'FIELD_COLOR', 'COLOR');
INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'GET_MAP_INFO', 'map_raion_info');
INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'LINKED_OBJECT_CODE', 'REPORT_SVOD');
INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'MAP_CLIENT', '/images/map_raion.bmp');
INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'MAP_SERVER', '/images/map_raion.bmp');
INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'TITLE', 'Карта районов');
INSERT INTO print_obj_props VALUES ('REPORT_SVOD_MAP', 'CLOSE_CODE', 'LINK_DOC');
INSERT INTO print_obj_props VALUES ('DICTIONARY_RAION', 'SELECT_RECORDS_METHOD_SQL', 'select NAME_ORG, COLOR, LINK_DOC from map_raions order by LINK_DOC');
GO

CREATE TABLE map_raions (LINK_DOC int PRIMARY KEY, NAME_ORG nvarchar(100) NOT NULL, COLOR int NOT NULL, INFO nvarchar(200) NOT NULL);
INSERT INTO map_raions VALUES (1, 'Северный район', 16711680, 'Северный район: 12 учреждений');
INSERT INTO map_raions VALUES (2, 'Южный район', 32768, 'Южный район: 7 учреждений');
GO

CREATE PROCEDURE map_raion_info @varKSiColor int AS
SELECT INFO FROM map_raions WHERE COLOR = @varKSiColor
GO
