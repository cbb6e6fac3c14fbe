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
-- FormChoiceDocCode (issue 7): the documents that a service mode applies to, of which the user
-- chooses one (EXECUTE_SERVICE_MODES called with the mode code alone answers obj_name, obj_code).
CREATE TABLE service_mode_objects (mode_code varchar(100) NOT NULL, obj_code varchar(100) NOT NULL, obj_name nvarchar(255) NOT NULL, sort int NOT NULL);
INSERT INTO service_mode_objects VALUES ('PAY_ORDER_CREATE', 'DOC_PAY_ORDER', 'Платежное поручение', 1);
INSERT INTO service_mode_objects VALUES ('PAY_ORDER_CREATE', 'DOC_CASH_ORDER', 'Заявка на кассовый расход', 2);
GO

CREATE PROCEDURE EXECUTE_SERVICE_MODES @cDocCode varchar(100) = NULL, @cModeCode varchar(100), @RID varchar(36) = NULL, @PRID varchar(36) = NULL AS
SELECT obj_name AS OBJ_NAME, obj_code AS OBJ_CODE FROM service_mode_objects WHERE mode_code = @cModeCode ORDER BY sort
GO

-- FormExLimitRospis (issue 7): the budget list (роспись) by quarters, and the limit calculation
-- BR_GEN_LBO that answers its protocol: the quarter's sum at the given percent.
CREATE TABLE br_rospis (link int PRIMARY KEY, account int NOT NULL, item int NOT NULL, quarter int NOT NULL, summa money NOT NULL);
INSERT INTO br_rospis VALUES (1, 40, 7, 1, 1000.00);
INSERT INTO br_rospis VALUES (2, 41, 7, 1, 500.00);
INSERT INTO br_rospis VALUES (3, 40, 8, 2, 800.00);
GO

CREATE PROCEDURE BR_GEN_LBO @nMode int, @DocPeriod int, @FullRecalc int, @UseChanges int, @Round int, @Percent int, @Date varchar(30), @DateDoc varchar(30), @TableAccounts varchar(30) = NULL, @TableItems varchar(30) = NULL AS
SELECT 'Лимиты на ' || @Date || ': строк ' || count(*) || ', сумма ' || printf('%.2f', ifnull(sum(summa), 0) * @Percent / 100.0) AS protocol
FROM br_rospis WHERE quarter = @DocPeriod + 1
GO
-- pda.AccStateList (issue 9): documents of a class listed by LIST (link, name).
CREATE TABLE list_documents (obj_code varchar(64) NOT NULL, link int NOT NULL, name nvarchar(255) NOT NULL);
INSERT INTO list_documents VALUES ('DOCUMENTS_ACCSTATE', 101, 'Состояние лицевых счетов');
INSERT INTO list_documents VALUES ('DOCUMENTS_ACCSTATE', 102, 'Остатки на счетах');
GO

CREATE PROCEDURE LIST @cObjCode varchar(64), @RID uniqueidentifier = NULL AS
SELECT link, name FROM list_documents WHERE obj_code = @cObjCode ORDER BY link
GO

-- Dictionary (type=acc) and pda.AccState (issue 9): accounts with their correspondents
-- (Select_Dict_Account: @nLink 0 = all, else the account; @cSearch = start of the account number).
CREATE TABLE dict_account (account int NOT NULL, baccount int, corr int NOT NULL, caccount varchar(30) NOT NULL, corr_sname nvarchar(255) NOT NULL, ccorr varchar(12), state int NOT NULL);
INSERT INTO dict_account VALUES (11, 21, 31, '40204810000000000001', 'Управление образования', '7701000001', 1);
INSERT INTO dict_account VALUES (12, NULL, 32, '40204810000000000002', 'Управление культуры', NULL, 1);
INSERT INTO dict_account VALUES (13, 23, 33, '40101810000000000003', 'Закрытый счёт', NULL, 0);
GO

CREATE PROCEDURE Select_Dict_Account @nMode int, @nLink int, @cCode varchar(30) = NULL, @cSearch nvarchar(255) = '', @cFields nvarchar(4000) = '', @cFrom nvarchar(4000) = '', @cWhere nvarchar(4000) = '', @cInto nvarchar(255) = '', @GroupAccount int = 0, @SumKindCode varchar(30) = NULL AS
SELECT account AS ACCOUNT, baccount AS BACCOUNT, corr AS CORR, caccount AS CACCOUNT, corr_sname AS CORR_SNAME, ccorr AS CCORR
FROM dict_account WHERE state = 1 AND (@nLink = 0 OR account = @nLink) AND caccount LIKE @cSearch || '%'
ORDER BY caccount
GO

-- pda.AccState (issue 9): the state of the accounts put into Sys_Control_Corr_Acc under a RID
-- (AccStateShow with @RID: rows up to @cEndDate), and the fields of the table (without @RID).
CREATE TABLE Sys_Control_Corr_Acc (rid uniqueidentifier NOT NULL, account int, baccount int, corr int);
CREATE TABLE acc_state (account int NOT NULL, ddate varchar(8) NOT NULL, doc nvarchar(255) NOT NULL, sum_in money NOT NULL, sum_out money NOT NULL);
INSERT INTO acc_state VALUES (11, '20261110', 'Остаток на начало', 1500.5, 0);
INSERT INTO acc_state VALUES (11, '20261120', 'Платёжное поручение 7', 0, 250.25);
INSERT INTO acc_state VALUES (11, '20261215', 'Платёжное поручение 9', 0, 100);
CREATE TABLE acc_state_fields (orders int NOT NULL, title nvarchar(64) NOT NULL, field_data varchar(32) NOT NULL, input_mask varchar(32));
INSERT INTO acc_state_fields VALUES (1, 'Отметка', 'checked', NULL);
INSERT INTO acc_state_fields VALUES (2, 'Документ', 'doc', NULL);
INSERT INTO acc_state_fields VALUES (3, 'Поступило', 'sum_in', '#,0.00');
INSERT INTO acc_state_fields VALUES (4, 'Выбыло', 'sum_out', '#,0.00');
GO

CREATE PROCEDURE AccStateShow @RID uniqueidentifier = NULL, @nLink int = 0, @cEndDate varchar(8) = NULL AS
SELECT title, field_data, input_mask, doc, sum_in, sum_out FROM (
  SELECT 0 AS k, orders, title, field_data, input_mask, NULL AS doc, NULL AS sum_in, NULL AS sum_out FROM acc_state_fields WHERE @RID IS NULL
  UNION ALL
  SELECT 1, 0, NULL, NULL, NULL, s.doc, s.sum_in, s.sum_out FROM acc_state s JOIN Sys_Control_Corr_Acc x ON x.account = s.account
  WHERE x.rid = @RID AND s.ddate <= @cEndDate) ORDER BY k, orders
GO

-- pda.SumItemization (issue 9): the documents behind a sum of the control panel
-- (D0512884_SELECT_DOCS for panel type 0; exec 0 = not executed, not shown).
CREATE TABLE d0512884_docs (ddate varchar(8) NOT NULL, baccount int NOT NULL, bcorr int NOT NULL, part int NOT NULL, row int NOT NULL, NUMBER varchar(20), DATE datetime, SUM_CALC money NOT NULL, CORR_SNAME nvarchar(255), CACCOUNT varchar(30), CORR3_SNAME nvarchar(255), CACCOUNT3 varchar(30), "exec" int NOT NULL);
INSERT INTO d0512884_docs VALUES ('20261201', 0, 0, 1, 1, '15', '2026-12-01 00:00:00', 1200.5, 'Министерство финансов', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20261201', 0, 0, 1, 1, '16', '2026-12-01 00:00:00', 300, 'Министерство финансов', '40201810000000000001', 'Управление культуры', '40204810000000000002', 1);
INSERT INTO d0512884_docs VALUES ('20261201', 0, 0, 1, 1, '17', '2026-12-01 00:00:00', 999, 'Министерство финансов', '40201810000000000001', 'Управление культуры', '40204810000000000002', 0);
GO

CREATE PROCEDURE D0512884_SELECT_DOCS @dDate varchar(8), @nBaccount int, @nBCorr int, @nPart int, @nRow int, @nLink int = 0 AS
SELECT NUMBER, DATE, SUM_CALC, CORR_SNAME, CACCOUNT, CORR3_SNAME, CACCOUNT3, "exec" FROM d0512884_docs
WHERE ddate = @dDate AND baccount = @nBaccount AND bcorr = @nBCorr AND part = @nPart AND row = @nRow ORDER BY NUMBER
GO

-- report.aspx (issue 9): objects of the system (s_objects, read also by dbo.obj_id), the report
-- objects and user filters (object_var), their property values (object_var_values) and records
-- (object_var_records); report 1001 is a query report (SQUERY_) without settings or filters.
CREATE TABLE s_objects (link int PRIMARY KEY, code varchar(64) NOT NULL);
INSERT INTO s_objects VALUES (1, 'SQUERY_PAYMENTS');
INSERT INTO s_objects VALUES (2, 'SQUERY_FILTER');
INSERT INTO s_objects VALUES (3, 'SQUERY_OTBOR');
INSERT INTO s_objects VALUES (4, 'SQUERY_USER_OTBOR');
INSERT INTO s_objects VALUES (5, 'SQUERY_OTBOR_CHECK');
INSERT INTO s_objects VALUES (6, 'SQUERY_OTBOR_VALUE');
INSERT INTO s_objects VALUES (7, 'SQUERY_LINK_TREE');
INSERT INTO s_objects VALUES (8, 'SQUERY_USER_VARIANT');
CREATE TABLE object_var (link INTEGER PRIMARY KEY, object int NOT NULL, name nvarchar(255), orders int, users int, link_self int, link_state int);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1001, 1, 'Платежи за период', 1, 0, NULL, NULL);
CREATE TABLE object_var_values (link_up int NOT NULL, property int NOT NULL, value nvarchar(255), users int);
CREATE TABLE object_var_records (link_up int NOT NULL, record int NOT NULL);
GO

-- The objects of a report with the user's filter (obj_code, link, name, orders, link_self,
-- link_state) and their property values (prop_code, link_up, property, value, users).
CREATE PROCEDURE m_get_squery_objects @nLink int, @nUser int AS
SELECT s.code AS obj_code, ov.link, ov.name, ov.orders, ov.link_self, ov.link_state
FROM object_var ov JOIN s_objects s ON s.link = ov.object
WHERE ov.link_self = @nLink OR ov.link_self IN (SELECT link FROM object_var WHERE link_self = @nLink AND users = @nUser)
ORDER BY ov.orders;
SELECT s.code AS prop_code, v.link_up, v.property, v.value, v.users
FROM object_var_values v JOIN s_objects s ON s.link = v.property JOIN object_var ov ON ov.link = v.link_up
WHERE ov.link_self = @nLink OR ov.link_self IN (SELECT link FROM object_var WHERE link_self = @nLink AND users = @nUser)
GO
-- FormOperationTree (issue 7): the operations tree; a row's children are the rows whose LINK_SELF
-- is its SORT. web_operation_tree answers the operation found by code first, then the others.
CREATE TABLE IF NOT EXISTS s_operations (SORT int PRIMARY KEY, LINK_SELF int, NAME nvarchar(254), CODE varchar(254), IMAGE_ID varchar(50));
INSERT INTO s_operations VALUES (1, NULL, 'Платёжные поручения', 'OPER_PP', 'folder');
INSERT INTO s_operations VALUES (2, 1, 'Создание платёжного поручения', 'OPER_PP_NEW', NULL);
INSERT INTO s_operations VALUES (3, 1, 'Отправка платёжных поручений', 'OPER_PP_SEND', 'send');
INSERT INTO s_operations VALUES (4, 3, 'Подпись', 'OPER_PP_SIGN', NULL);
GO

CREATE PROCEDURE web_operation_tree @cOper varchar(254) AS
SELECT SORT, LINK_SELF, NAME, CODE, IMAGE_ID FROM s_operations
WHERE EXISTS (SELECT 1 FROM s_operations r WHERE r.CODE = @cOper)
ORDER BY CODE = @cOper DESC, SORT
GO

-- FormUserInfo (issue 7): the accounts of the signed-in user's correspondent (corr_user_data())
-- and the counts of documents by status (DOCS_INFO; with @cModeCode the status text of that mode).
CREATE TABLE IF NOT EXISTS corr_user_accounts (login nvarchar(128), caccount varchar(20), corr_n nvarchar(254), ccorr varchar(12));
INSERT INTO corr_user_accounts VALUES ('budget', '40204810000000000001', 'Управление образования', '7701000001');
INSERT INTO corr_user_accounts VALUES ('budget', '40204810000000000001', 'Управление образования', '7701000001');
INSERT INTO corr_user_accounts VALUES ('budget', '40204810000000000002', 'Управление образования', '7701000001');
GO

CREATE VIEW IF NOT EXISTS corr_user_data AS SELECT caccount, corr_n, ccorr FROM corr_user_accounts;
GO

CREATE TABLE IF NOT EXISTS docs_info_rows (mode_code varchar(50), msg nvarchar(254), count int);
INSERT INTO docs_info_rows VALUES ('NEW', 'Новые', 3);
INSERT INTO docs_info_rows VALUES ('SENT', 'Отправленные', 12);
GO

CREATE PROCEDURE DOCS_INFO @cModeCode varchar(50) = '', @cParam1 varchar(254) = '' AS
SELECT msg, count, mode_code FROM docs_info_rows WHERE @cModeCode = '' OR mode_code = @cModeCode
GO

-- FormInfoPortalDetailNew (issue 7): the full text of a news item (EDIT of object BLOCK_NEWS).
CREATE TABLE IF NOT EXISTS block_news (LINK int PRIMARY KEY, MSG nvarchar(254), FULLMSG ntext);
INSERT INTO block_news VALUES (1, 'Обновление', 'Сервер обновлён до версии 13.1.');
GO

CREATE PROCEDURE EDIT @ObjCode varchar(254), @Link int, @RID varchar(50) = NULL AS
SELECT LINK, FULLMSG FROM block_news WHERE @ObjCode = 'BLOCK_NEWS' AND LINK = @Link
GO

-- eod_fin_src_stateGrid (FormStateAnaliticHistory, issue 7): the history of a document's states
-- (GZW_CHANGE_DOC_MODE @cMode='get'): the document's head, then its changes, LINK first.
CREATE TABLE IF NOT EXISTS gzw_doc_mode_history (LINK int PRIMARY KEY, DOC_LINK int, DATE_CHANGE datetime, STATE_OLD nvarchar(100), STATE_NEW nvarchar(100), USER_NAME nvarchar(128), NOTE nvarchar(254));
INSERT INTO gzw_doc_mode_history VALUES (701, 70, '2026-03-02 10:15:00', 'Черновик', 'На согласовании', 'budget', '');
INSERT INTO gzw_doc_mode_history VALUES (702, 70, '2026-03-03 16:40:00', 'На согласовании', 'Утверждён', 'admin', 'Подписан');
GO

CREATE PROCEDURE GZW_CHANGE_DOC_MODE @nLink int, @cMode varchar(20) = 'get', @cComment nvarchar(254) = NULL AS
SELECT DOC_LINK AS LINK, count(*) AS CHANGES FROM gzw_doc_mode_history WHERE DOC_LINK = @nLink AND @cMode = 'get' GROUP BY DOC_LINK
SELECT LINK, DATE_CHANGE, STATE_OLD, STATE_NEW, USER_NAME, NOTE FROM gzw_doc_mode_history WHERE DOC_LINK = @nLink AND @cMode = 'get' ORDER BY LINK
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

-- ControlSVLBO.aspx (issue 8): the control of budget obligations over the links the page puts
-- into its #table (@nMode 7).
CREATE TABLE svlbo_control (link int PRIMARY KEY, account varchar(20) NOT NULL, result nvarchar(200) NOT NULL);
INSERT INTO svlbo_control VALUES (1, '03100643000', 'Лимиты не превышены');
GO

CREATE PROCEDURE web_temp_collection @nMode int, @cTable varchar(100) AS
SELECT c.account AS ACCOUNT, c.result AS RESULT FROM svlbo_control c JOIN #iia_temp_link_table t ON t.link = c.link WHERE @nMode = 7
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

-- FormSelectedReports (fSvodReports, issue 9): the names of the objects, and the sums a summary
-- report of a document class adds up (get_sumnumstr: '' = the report is not supported).
ALTER TABLE s_objects ADD COLUMN name nvarchar(255);
INSERT INTO s_objects (link, code, name) VALUES (20, 'DOCUMENTS_0512884', 'Сводный отчёт о поступлениях');
CREATE TABLE svod_sumnumstr (object int NOT NULL, sumnumstr varchar(255) NOT NULL);
GO

CREATE PROCEDURE get_sumnumstr @cObject varchar(20) AS
SELECT ifnull((SELECT sumnumstr FROM svod_sumnumstr WHERE object = @cObject), '')
GO

-- Settings that UserSqlDates reads on pda.AccState, pda.ReportsList and report.aspx (issue 9):
-- the calculation date and the period, common values.
INSERT OR IGNORE INTO obj_prop_values VALUES ('NASTR_RASH_DATE', 'DATE_VALUE', -1, '20261201');
INSERT OR IGNORE INTO obj_prop_values VALUES ('NASTR_BEGIN_DATE', 'DATE_VALUE', -1, '20260101');
INSERT OR IGNORE INTO obj_prop_values VALUES ('NASTR_END_DATE', 'DATE_VALUE', -1, '20261231');
GO

-- dbo.obj_id over both object tables: s_objects (report.aspx, issue 9) and print_objects (the
-- printing pages); the same object code stands in one of them.
CREATE FUNCTION OBJ_ID @code varchar(100) AS
SELECT link FROM (SELECT link FROM s_objects WHERE code = @code UNION ALL SELECT link FROM print_objects WHERE code = @code) LIMIT 1
GO

-- FormContractGrid, FormDemandFailureGrid, FormQualityDemandGrid (issue 9): nested grids of a
-- procurement document; saving is closed when an analytic of the credit document (Object_Credit
-- under DICTIONARY_ANALITIC) is among the read-only records of the user (Get_Val_Rec_User).
INSERT INTO s_objects (link, code, name) VALUES (30, 'DICTIONARY_ANALITIC', 'Аналитические признаки');
INSERT INTO s_objects (link, code, name) VALUES (31, 'REF_GZW_EQ_PARAM', 'Типы параметров эквивалентности');
CREATE TABLE Credit_Doc (link int PRIMARY KEY);
INSERT INTO Credit_Doc VALUES (501);
INSERT INTO Credit_Doc VALUES (502);
CREATE TABLE Object_Credit (link_up int NOT NULL, object_dict int NOT NULL, req int NOT NULL);
INSERT INTO Object_Credit VALUES (501, 30, 7);
INSERT INTO Object_Credit VALUES (502, 30, 8);
CREATE TABLE obj_prop_records (obj varchar(100) NOT NULL, prop varchar(100) NOT NULL, user_id int NOT NULL, record int NOT NULL);
INSERT INTO obj_prop_records VALUES ('DICTIONARY_ANALITIC', 'NASTR_ANALITIC_READONLY', -1, 7);
CREATE TABLE gzw_contract_months (link INTEGER PRIMARY KEY, link_up int NOT NULL, year int NOT NULL, num int NOT NULL, month varchar(20) NOT NULL, summa money, comment varchar(1024));
INSERT INTO gzw_contract_months VALUES (1, 502, 2026, 1, 'январь', 1000.5, 'аванс');
INSERT INTO gzw_contract_months VALUES (2, 502, 2026, 2, 'февраль', 250, NULL);
CREATE TABLE gzw_dict_failure (link int PRIMARY KEY, name nvarchar(255) NOT NULL);
INSERT INTO gzw_dict_failure VALUES (1, 'Нет средств');
INSERT INTO gzw_dict_failure VALUES (2, 'Не соответствует плану');
CREATE TABLE gzw_demand_failure (link INTEGER PRIMARY KEY, link_up int NOT NULL, fail int NOT NULL, comment varchar(1000));
INSERT INTO gzw_demand_failure VALUES (1, 502, 2, 'нет в плане закупок');
CREATE TABLE gzw_quality_demand (link INTEGER PRIMARY KEY, link_up int NOT NULL, number varchar(20), name varchar(500));
INSERT INTO gzw_quality_demand VALUES (1, 502, '1', 'ГОСТ 9142-90');
CREATE TABLE gzw_equivalence_param (link INTEGER PRIMARY KEY, link_up int NOT NULL, number varchar(20), name varchar(500), type int, value varchar(1000), izm int);
INSERT INTO gzw_equivalence_param VALUES (1, 502, '1', 'Плотность', 1, '1,2', 0);
CREATE TABLE s_note (link int PRIMARY KEY, object int NOT NULL, value nvarchar(255));
INSERT INTO s_note VALUES (1, 31, 'Числовой');
INSERT INTO s_note VALUES (2, 31, 'Текстовый');
GO

-- The records of a property of an object for a user (0 = the signed-in user's own, -1 = common).
CREATE FUNCTION Get_Val_Rec_User @obj varchar(100), @prop varchar(100), @users int = 0 AS
SELECT record FROM obj_prop_records WHERE obj = @obj AND prop = @prop AND user_id IN (ifnull(@users, 0), -1)
GO

CREATE PROCEDURE GZW_SELECT_CONTRACT_NESTED_GRID @nLink int = NULL, @nLink_up int, @nYear int AS
SELECT link AS _link, num AS _num, month, summa, comment FROM gzw_contract_months
WHERE link_up = @nLink_up AND year = @nYear ORDER BY num
GO

-- Saving puts the rows of #grid1 in place of the document's months of the year; @nRes 0 = saved.
CREATE PROCEDURE GZW_SAVE_CONTRACT_NESTED_GRID @nLink int = NULL, @nLink_up int, @year int, @nRes int OUTPUT AS
DELETE FROM gzw_contract_months WHERE link_up = @nLink_up AND year = @year;
INSERT INTO gzw_contract_months (link_up, year, num, month, summa, comment) SELECT @nLink_up, @year, num, month, summa, comment FROM #grid1;
SET @nRes = 0
GO

CREATE PROCEDURE GZW_SELECT_NESTED_GRID_DEMAND_FAILURE @nLink int = NULL, @nLink_up int AS
SELECT link AS _link, fail, comment FROM gzw_demand_failure WHERE link_up = @nLink_up ORDER BY link
GO

CREATE PROCEDURE GZW_SELECT_DICT_FAILURE AS
SELECT link, name FROM gzw_dict_failure ORDER BY link
GO

CREATE PROCEDURE GZW_SAVE_NESTED_GRID_DEMAND_FAILURE @nLink int = NULL, @nLink_up int, @nRes int OUTPUT AS
DELETE FROM gzw_demand_failure WHERE link_up = @nLink_up;
INSERT INTO gzw_demand_failure (link_up, fail, comment) SELECT @nLink_up, fail, comment FROM #grid;
SET @nRes = 0
GO

CREATE PROCEDURE GZW_SELECT_NESTED_GRID @nLink int = NULL, @nLink_up int AS
SELECT link AS _link, number, name FROM gzw_quality_demand WHERE link_up = @nLink_up ORDER BY link;
SELECT link AS _link, number, name, type, value, izm FROM gzw_equivalence_param WHERE link_up = @nLink_up ORDER BY link
GO

CREATE PROCEDURE GZW_SAVE_NESTED_GRID @nLink int = NULL, @nLink_up int, @nRes int OUTPUT AS
DELETE FROM gzw_quality_demand WHERE link_up = @nLink_up;
INSERT INTO gzw_quality_demand (link_up, number, name) SELECT @nLink_up, number, name FROM #grid1;
DELETE FROM gzw_equivalence_param WHERE link_up = @nLink_up;
INSERT INTO gzw_equivalence_param (link_up, number, name, type, value, izm) SELECT @nLink_up, number, name, type, value, izm FROM #grid2;
SET @nRes = 0
GO
