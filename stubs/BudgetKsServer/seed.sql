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

-- Procurement registration and guest sign-in (issue 10): FormLoginAdd.aspx, UserRegister.aspx,
-- UserLoginRegInfo.aspx and LanvoNo.Administration.UserAdministration.
-- The guest login that the public pages sign in with (FormLoginAdd.aspx.cs: web_gz_guest and the
-- password placeholder as the code writes it), and its database user.
INSERT INTO stub_logins VALUES ('web_gz_guest', '<GUEST_PASSWORD>');
INSERT INTO sysusers VALUES (1010, 0, 'web_gz_guest');
INSERT INTO web_user_info VALUES (1010, 0, 0);
GO

-- Customers (buyers) a supplier's operator registers under: link_up NULL - top level.
CREATE TABLE gzw_corr_tree (link int PRIMARY KEY, name nvarchar(255) NOT NULL, link_up int NULL);
INSERT INTO gzw_corr_tree VALUES (101, 'Администрация района', NULL);
INSERT INTO gzw_corr_tree VALUES (102, 'Управление образования', NULL);
INSERT INTO gzw_corr_tree VALUES (201, 'Школа № 1', 102);
INSERT INTO gzw_corr_tree VALUES (202, 'Школа № 2', 102);
GO

-- @nMode 1 top-level customers, 2 subordinate ones, 3 those under @nLink: link, name.
CREATE PROCEDURE GZW_GET_CORR_TREE @nMode int, @nLink int = NULL AS
SELECT link, name FROM gzw_corr_tree
WHERE (CAST(@nMode AS int) = 1 AND link_up IS NULL) OR (CAST(@nMode AS int) = 2 AND link_up IS NOT NULL)
  OR (CAST(@nMode AS int) = 3 AND link_up = CAST(@nLink AS int))
ORDER BY name
GO

-- Legal forms of organisations (UserRegister.aspx).
CREATE TABLE gzw_pravform (link int PRIMARY KEY, name nvarchar(255) NOT NULL);
INSERT INTO gzw_pravform VALUES (1, 'Общество с ограниченной ответственностью');
INSERT INTO gzw_pravform VALUES (2, 'Акционерное общество');
GO

CREATE PROCEDURE DICT_PRAVFORM_LIST AS
SELECT link, name FROM gzw_pravform ORDER BY link
GO

-- Registered suppliers: status '0' new, '1' problem, '2' registration on, '3' stopped.
CREATE TABLE gzw_users (link INTEGER PRIMARY KEY, login nvarchar(128) NULL, password nvarchar(128) NULL,
  user_type nvarchar(64) NULL, name nvarchar(255) NULL, inn varchar(12) NULL, status char(1) NOT NULL);
INSERT INTO gzw_users VALUES (301, 'postavshik', 'md5hash', 'Юридическое лицо', 'ООО "Поставщик"', '7701000001', '0');
GO

-- Registration of a supplier (@cLogin given: a new row, @cRes its link), a status change of
-- supplier @nLink (@cStatus), or the current user's password change (@nMode 0: result 'ok').
CREATE PROCEDURE GZW_USER_ADD @cLogin nvarchar(128) = NULL, @cPassword nvarchar(128) = NULL,
  @cSign ntext = NULL, @cSignStr ntext = NULL, @cStatus char(1) = NULL, @cUserType nvarchar(64) = NULL,
  @cOksmCode varchar(10) = NULL, @cJuridicalAddress nvarchar(255) = NULL, @cName nvarchar(255) = NULL,
  @cSname nvarchar(255) = NULL, @cPhone varchar(50) = NULL, @cFax varchar(50) = NULL, @cEmail varchar(100) = NULL,
  @cBossDocument nvarchar(255) = NULL, @cInn varchar(12) = NULL, @cDoverFio nvarchar(255) = NULL,
  @cBankDetails nvarchar(255) = NULL, @cForm varchar(10) = NULL, @cBossFio nvarchar(255) = NULL,
  @cBossPost nvarchar(255) = NULL, @cBossPhone varchar(50) = NULL, @cCppu varchar(9) = NULL,
  @cPostAddress nvarchar(255) = NULL, @cStateSupport nvarchar(255) = NULL, @cContactFio nvarchar(255) = NULL,
  @cContactPhone varchar(50) = NULL, @cContactPosition nvarchar(255) = NULL, @cBankName nvarchar(255) = NULL,
  @cBankAccount varchar(20) = NULL, @cSmp char(1) = NULL, @nLink int = NULL, @nMode int = NULL,
  @cRes varchar(254) = NULL OUTPUT AS
INSERT INTO gzw_users (login, password, user_type, name, inn, status)
SELECT @cLogin, @cPassword, @cUserType, @cName, @cInn, @cStatus WHERE @cLogin IS NOT NULL;
SET @cRes = (SELECT CAST(max(link) AS varchar(20)) FROM gzw_users WHERE login = @cLogin);
UPDATE gzw_users SET status = @cStatus WHERE link = @nLink;
SELECT 'ok' AS res WHERE @nMode IS NOT NULL
GO

-- A supplier's sign-in card: one row of "label#&#value" columns ("&head&" - a heading; pwd,
-- status - hidden fields of the page).
CREATE PROCEDURE GZW_USER_GET_LOGIN @nLink int, @nMode int = NULL AS
SELECT 'Пользователь#&#&head&' AS c0, 'Логин#&#' || login AS c1, 'Наименование#&#' || name AS c2,
  'ИНН#&#' || inn AS c3, 'status#&#' || status AS c4, 'pwd#&#' || password AS c5
FROM gzw_users WHERE link = @nLink
GO

-- Sign-in of a customer's operator (@cUserLogin given: a new row, @cRes its link), or of supplier
-- @cUserLink: @nMode 1 login given (status '2'), 2 supplier deleted, 3 login taken away (status '0').
CREATE TABLE gzw_logins (link INTEGER PRIMARY KEY, corr int NOT NULL, login nvarchar(128) NOT NULL,
  fio nvarchar(255) NULL, post nvarchar(255) NULL, phone varchar(50) NULL, email varchar(100) NULL);
GO

CREATE PROCEDURE GZW_LOGIN_ADD @cUserLink int, @nMode int = 0, @cUserLogin nvarchar(128) = NULL,
  @cUserPass nvarchar(128) = NULL, @cUserFio nvarchar(255) = NULL, @cUserPost nvarchar(255) = NULL,
  @cUserPhone varchar(50) = NULL, @cUserEmail varchar(100) = NULL, @cRes varchar(254) OUTPUT AS
INSERT INTO gzw_logins (corr, login, fio, post, phone, email)
SELECT @cUserLink, @cUserLogin, @cUserFio, @cUserPost, @cUserPhone, @cUserEmail WHERE @cUserLogin IS NOT NULL;
UPDATE gzw_users SET status = '2' WHERE link = @cUserLink AND @nMode = 1;
UPDATE gzw_users SET status = '0' WHERE link = @cUserLink AND @nMode = 3;
DELETE FROM gzw_users WHERE link = @cUserLink AND @nMode = 2;
SET @cRes = (SELECT CASE WHEN @cUserLogin IS NOT NULL THEN (SELECT CAST(max(link) AS varchar(20)) FROM gzw_logins) ELSE 'ok' END)
GO

-- Sign-in rules (issue 6): a SQL Server login that is not a user of the Budget-KS database.
INSERT INTO stub_logins VALUES ('nouser', 'nouser');
GO

-- Functions (issue 6): a block "CREATE FUNCTION name (@a type, ...) AS SELECT ..." (no RETURNS, no
-- BEGIN/END) is kept by the stand-in, which puts the SELECT in parentheses in place of each call
-- name(args), each parameter replaced by its argument: a scalar function is a one-column SELECT,
-- a table-valued one is read after FROM. Write bodies without the dbo. prefix.
-- Objects of the complex (dbo.obj_id) and the current user's rights on them (obj_access(0), read by
-- SettingsAdapter.GetAccess as FormPacketSVDOC reads it; the stand-in gives every user the same).
CREATE TABLE IF NOT EXISTS s_objects (link int PRIMARY KEY, code varchar(128) NOT NULL COLLATE NOCASE);
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9001, 'COLUMN_DICT_POSTGZ_LOG');
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9002, 'DICTIONARY_CORR_POST_GZ');
CREATE TABLE obj_access_rights (object int PRIMARY KEY, access int NOT NULL);
INSERT INTO obj_access_rights VALUES (9002, 35);
GO

CREATE FUNCTION obj_id (@cCode varchar(128)) AS
SELECT link FROM s_objects WHERE code = @cCode
GO

CREATE FUNCTION obj_access (@nUser int) AS
SELECT object, access FROM obj_access_rights
GO

-- Procurement registration (issue 10): the supplier's login (s_corr_app, column
-- COLUMN_DICT_POSTGZ_LOG), whether an INN is taken, and whether a supplier has an EDS key.
CREATE TABLE s_corr_app (link_up int NOT NULL, object int NOT NULL, value nvarchar(255) NULL);
INSERT INTO s_corr_app VALUES (301, 9001, 'postavshik');
CREATE TABLE gzw_user_eds (link int PRIMARY KEY);
GO

CREATE FUNCTION GZW_IS_INN_GZ (@cInn varchar(12)) AS
SELECT CAST(count(*) AS varchar(1)) FROM gzw_users WHERE inn = @cInn
GO

CREATE FUNCTION gzw_presence_eds (@nLink int) AS
SELECT count(*) FROM gzw_user_eds WHERE link = @nLink
GO

-- Whether a login is a user of the database (@nRes 1 - taken), and the deletion of a supplier
-- that has no EDS key after registration.
CREATE PROCEDURE admin_is_user_exists @cLoginName varchar(50), @nRes int OUTPUT AS
SET @nRes = (SELECT count(*) FROM sysusers WHERE name = @cLoginName)
GO

CREATE PROCEDURE GZW_USER_DELETE @nLink int AS
DELETE FROM gzw_users WHERE link = @nLink
GO

-- Reference settings (issue 6, ObjSettingsAdapter.SaveRefer as UserSettingsRefLogic.SaveRefers):
-- SET_TFD keeps the records chosen for a property of an object (per user; -1 - common) from the
-- caller's #TMP_INS_LINKS and #TMP_DEL_LINKS.
CREATE TABLE obj_prop_records (obj_code varchar(128) NOT NULL, prop_code varchar(128) NOT NULL,
  uid int NOT NULL, record int NOT NULL);
GO

CREATE PROCEDURE SET_TFD @cObjCode varchar(128), @cPropCode varchar(128), @cDict varchar(128), @nUser int = NULL AS
DELETE FROM obj_prop_records WHERE obj_code = @cObjCode AND prop_code = @cPropCode AND uid = ifnull(@nUser, -1)
  AND record IN (SELECT record FROM #TMP_DEL_LINKS);
INSERT INTO obj_prop_records (obj_code, prop_code, uid, record)
SELECT @cObjCode, @cPropCode, ifnull(@nUser, -1), record FROM #TMP_INS_LINKS WHERE record IS NOT NULL
GO

-- Contract passport (issue 10, Form_ContractPassport.aspx): GZW_CONTRACT_INFO_FULL answers one row
-- of the contract @Link: its card, stage dates, budget-commitment data; KBK and product lists are
-- lines separated by line feeds.
CREATE TABLE gzw_contract_info (link int PRIMARY KEY, TODAY varchar(10) NULL, PREDMET nvarchar(255) NULL,
  NUMBER nvarchar(50) NULL, GRBS nvarchar(255) NULL, POST_NAME nvarchar(255) NULL, POST_INN varchar(12) NULL,
  RAZMESH nvarchar(255) NULL, FINANS nvarchar(255) NULL, DATE_RAZM datetime NULL, ZAKAZ_NAME nvarchar(255) NULL,
  ZAKAZ_INN varchar(12) NULL, pzz_num nvarchar(50) NULL, CENA decimal(18,2) NULL,
  kbk_code nvarchar(1000) NULL, kbk_name nvarchar(1000) NULL, kbk_sum nvarchar(1000) NULL,
  d_to_cord datetime NULL, d_ret_cord datetime NULL, d_ok_cord datetime NULL, d_to_otv datetime NULL,
  d_ret_otv datetime NULL, d_ok_otv datetime NULL, d_to_see datetime NULL, d_ret_see datetime NULL,
  d_ok_see datetime NULL, d_to_fin datetime NULL, d_ret_fin datetime NULL, d_ok_fin datetime NULL,
  d_to_zad datetime NULL, d_ret_zad datetime NULL, d_ok_zad datetime NULL, d_otrabot datetime NULL,
  zbp_d_form datetime NULL, zbp_d_grbs datetime NULL, zbp_d_min datetime NULL, zbp_d_vkl datetime NULL,
  zbp_s_grbs decimal(18,2) NULL, zbp_s_min decimal(18,2) NULL, zbp_sum decimal(18,2) NULL,
  prod_inc nvarchar(1000) NULL, prod_name nvarchar(1000) NULL, prod_izm nvarchar(1000) NULL, prod_count nvarchar(1000) NULL);
INSERT INTO gzw_contract_info (link, TODAY, PREDMET, NUMBER, GRBS, POST_NAME, POST_INN, RAZMESH, FINANS, DATE_RAZM,
  ZAKAZ_NAME, ZAKAZ_INN, pzz_num, CENA, kbk_code, kbk_name, kbk_sum, d_to_cord, d_ok_cord, d_ok_see, d_ok_zad, d_otrabot,
  zbp_d_form, zbp_s_grbs, zbp_s_min, zbp_sum, prod_inc, prod_name, prod_izm, prod_count)
VALUES (401, '13.12.2026', 'Поставка учебников', 'К-17/2026', 'Управление образования', 'ООО "Поставщик"', '7701000001',
  'Открытый аукцион', 'Бюджет района', '2026-03-02 00:00:00', 'Школа № 1', '7702000001', '12', 150000.00,
  '07020000000', 'Общее образование', '150000.00', '2026-03-10 00:00:00', '2026-03-12 00:00:00', '2026-03-15 00:00:00',
  '2026-03-20 00:00:00', '2026-06-30 00:00:00', '2026-03-21 00:00:00', 120000.00, 150000.00, 150000.00,
  '1', 'Учебник', 'шт', '300.0000');
GO

CREATE PROCEDURE GZW_CONTRACT_INFO_FULL @Link int AS
SELECT * FROM gzw_contract_info WHERE link = @Link
GO

-- The operator's status change of supplier @nLink ('1' problem, '2' registration on, '3' stopped:
-- UserAdministration.SetOpUserProblem, StartOpUserRegister, StopOpUserRegister).
CREATE PROCEDURE GZW_OP_USER_ADD @cStatus char(1), @nLink int AS
UPDATE gzw_users SET status = @cStatus WHERE link = @nLink
GO

-- Property values of objects (dbo.get_val(object, property, mode)): registration without EDS keys
-- (NASTR_REG_IS_ECP '0', read by UserRegister.IsECP and FormLoginAdd.IsECP).
CREATE TABLE obj_prop_values (obj_code varchar(128) NOT NULL COLLATE NOCASE, prop_code varchar(128) NOT NULL COLLATE NOCASE,
  value nvarchar(1000) NULL);
INSERT INTO obj_prop_values VALUES ('NASTR_REG_IS_ECP', 'CASE_VALUE', '0');
GO

CREATE FUNCTION get_val (@cObj varchar(128), @cProp varchar(128), @nMode int = NULL) AS
SELECT value FROM obj_prop_values WHERE obj_code = @cObj AND prop_code = @cProp
GO
