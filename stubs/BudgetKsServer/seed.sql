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

-- Go.aspx, ChoiceComplexes.aspx (issue 8): settings of objects, the value of a property of an
-- object for a user (user_id 0 = the signed-in user's own, -1 = the common value), read by
-- get_val_1 and the scalar dbo.get_val, written by set_val. (The same table as the
-- pda.ControlPanel block of issue 8's other half: keep one CREATE TABLE when both are merged.)
CREATE TABLE obj_prop_values (obj varchar(100) NOT NULL, prop varchar(100) NOT NULL, user_id int NOT NULL,
  value nvarchar(4000) NULL, PRIMARY KEY (obj, prop, user_id));
GO

INSERT INTO obj_prop_values VALUES ('NASTR_USER_COMPLEX_MASK', 'INT_VALUE', -1, '4');
INSERT INTO obj_prop_values VALUES ('NASTR_SHOW_COMPLEX_CHOICE', 'CASE_VALUE', -1, '2#Да#Нет');
GO

CREATE PROCEDURE get_val_1 @obj varchar(100), @prop varchar(100), @userId int = 0 AS
SELECT value FROM obj_prop_values WHERE obj = @obj COLLATE NOCASE AND prop = @prop COLLATE NOCASE
  AND user_id IN (ifnull(@userId, 0), -1)
ORDER BY user_id DESC LIMIT 1
GO

CREATE FUNCTION get_val @cObj varchar(100), @cProp varchar(100), @nUsers int RETURNS nvarchar(4000) AS
SELECT value FROM obj_prop_values WHERE obj = @cObj COLLATE NOCASE AND prop = @cProp COLLATE NOCASE
  AND user_id IN (ifnull(@nUsers, 0), -1)
ORDER BY user_id DESC LIMIT 1
GO

CREATE PROCEDURE set_val @cObj varchar(100), @cProp varchar(100), @nUsers int = 0, @value nvarchar(4000) = NULL AS
DELETE FROM obj_prop_values WHERE obj = @cObj AND prop = @cProp AND user_id = ifnull(@nUsers, 0);
INSERT INTO obj_prop_values SELECT @cObj, @cProp, ifnull(@nUsers, 0), @value WHERE @value IS NOT NULL
GO

-- ControlSVLBO.aspx, A_FormECPinfo.aspx (issue 8): web_temp_collection over the links that the page
-- puts into its #table: @nMode 7 the control of budget obligations (#iia_temp_link_table), @nMode 4
-- the signatures of the records of @cObjCode (#temp_link_table), @cTextOut their headers after '&'.
-- The empty tables of the same names stand for the #table the caller did not make (a #table of the
-- connection hides them).
CREATE TABLE "#iia_temp_link_table" (link int);
CREATE TABLE "#temp_link_table" (link int);
CREATE TABLE svlbo_control (link int PRIMARY KEY, account varchar(20) NOT NULL, result nvarchar(200) NOT NULL);
INSERT INTO svlbo_control VALUES (1, '03100643000', 'Лимиты не превышены');
CREATE TABLE ecp_signatures (obj_code varchar(100) NOT NULL, link int NOT NULL, signer nvarchar(200) NOT NULL, sign_date varchar(10) NOT NULL);
INSERT INTO ecp_signatures VALUES ('DOC_ECP', 1, 'Иванов И.И.', '12.01.2026');
INSERT INTO ecp_signatures VALUES ('DOC_ECP', 2, 'Петров П.П.', '13.01.2026');
GO

CREATE PROCEDURE web_temp_collection @nMode int, @cTable varchar(100), @cSqlTable varchar(100) = NULL,
  @cObjCode varchar(100) = NULL, @cTextOut varchar(1000) = NULL OUTPUT AS
SET @cTextOut = '&Подписал&Дата подписи'
SELECT t.link AS link, c.account AS ACCOUNT, c.result AS RESULT FROM svlbo_control c JOIN #iia_temp_link_table t ON t.link = c.link WHERE @nMode = 7
UNION ALL
SELECT t.link, e.signer, e.sign_date FROM ecp_signatures e JOIN #temp_link_table t ON t.link = e.link WHERE @nMode = 4 AND e.obj_code = @cObjCode
ORDER BY 1
GO

-- A_FormECPinfo.aspx (issue 8): schemas of objects: the fields (WEB_GET_DOC_FIELD_COLUMNS, columns
-- as DocumentEditSchemaAdapter reads them) and the settings (WEB_GET_DOC_SETTINGS: prop_code, value).
CREATE TABLE web_doc_fields (doc_code varchar(100) NOT NULL, CLASS_NAME varchar(50), OBJ_CODE varchar(100), FIELD_ALIAS varchar(100),
  FIELD_KEY varchar(100), FIELD_DATA varchar(100), TITLE nvarchar(200), ASPTYPE varchar(50), VISIBLE varchar(1));
CREATE TABLE web_doc_settings (obj_code varchar(100) NOT NULL, prop_code varchar(100) NOT NULL, value nvarchar(4000));
INSERT INTO web_doc_settings VALUES ('DOC_ECP', 'SQL_TABLE_NAME', 'doc_ecp');
INSERT INTO web_doc_settings VALUES ('DOC_ECP', 'TITLE', 'Документ с подписями');
GO

CREATE PROCEDURE WEB_GET_DOC_FIELD_COLUMNS @obj_code varchar(200), @prop_list varchar(2000) = NULL, @cClass varchar(100) = NULL, @cWhere varchar(2000) = NULL AS
SELECT CLASS_NAME, OBJ_CODE, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, TITLE, ASPTYPE, VISIBLE FROM web_doc_fields WHERE doc_code = @obj_code
GO

CREATE PROCEDURE WEB_GET_DOC_SETTINGS @cObjCode varchar(200) AS
SELECT prop_code, value FROM web_doc_settings WHERE obj_code = @cObjCode
GO

-- GetListPages.aspx (issue 8): the movement on the accounts picked in the account state form
-- (ACC_STATE_MOVE: @LinkVar the account), one row a document.
CREATE TABLE acc_state_move (link int PRIMARY KEY, account int NOT NULL, date datetime NOT NULL, note nvarchar(200), summa money);
INSERT INTO acc_state_move VALUES (1, 7, '2026-01-12 00:00:00', 'Поступление', 1500.00);
INSERT INTO acc_state_move VALUES (2, 7, '2026-01-13 00:00:00', 'Выплата', -250.50);
INSERT INTO acc_state_move VALUES (3, 8, '2026-01-13 00:00:00', 'Другой счет', 10.00);
GO

CREATE PROCEDURE ACC_STATE_MOVE @ObjCode varchar(100), @LinkVar varchar(20) = NULL, @Grp int = 0, @Field varchar(100) = NULL, @RID varchar(100) = NULL AS
SELECT link, date, note, summa FROM acc_state_move WHERE account = @LinkVar ORDER BY link
GO

-- GetListPages.aspx (issue 8): the toolbar of the account movement list (WEB_GET_TOOLBAR: the
-- buttons in order, then the user's access mask on the object).
CREATE TABLE web_toolbar_buttons (obj_code varchar(100) NOT NULL, ord int NOT NULL, code varchar(100) NOT NULL, parent_code varchar(100),
  name nvarchar(200) NOT NULL, image varchar(100), plugin varchar(200), style varchar(50), access int, gate_code varchar(100));
INSERT INTO web_toolbar_buttons VALUES ('ACC_STATE_MOVE', 1, 'TB_REFRESH', '', 'Обновить', 'refresh', 'RefreshList()', 'Button', 0, '');
INSERT INTO web_toolbar_buttons VALUES ('ACC_STATE_MOVE', 2, 'TB_EXCEL', '', 'Выгрузить в Excel', 'excel', 'ExportExcel()', 'Button', 1, '');
GO

CREATE PROCEDURE WEB_GET_TOOLBAR @cObjCode varchar(100), @nVisible int = NULL, @nVarLink int = NULL AS
SELECT code, parent_code, name, image, plugin, style, access, gate_code FROM web_toolbar_buttons WHERE obj_code = @cObjCode ORDER BY ord;
SELECT 65535 AS access_mask
GO
