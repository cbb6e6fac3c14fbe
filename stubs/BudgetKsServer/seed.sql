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
--   SELECT @v = expr FROM ..., EXEC other_procedure ..., RETURN expr, and IF <condition> before
--   one statement, which then runs only when the condition holds (ELSE before one statement runs
--   it when the preceding IF's condition did not hold). No WHILE or BEGIN ... END.
--   The call's parameters are bound by name; OUTPUT parameters are answered with their last value,
--   RETURN gives the return value (0 when none).
-- The licence procedures of master (xp_checkkey01, xp_logindbconnect, xp_logindbdisconnect,
-- xp_logincomplex) are refused by the server and are never to be added here.

-- SQL Server logins (SQL Server authentication) that the stand-in signs in.
CREATE TABLE stub_logins (name nvarchar(128) NOT NULL, password nvarchar(128) NOT NULL, PRIMARY KEY (name, password));
INSERT INTO stub_logins VALUES ('budget', 'budget');
INSERT INTO stub_logins VALUES ('admin', 'admin');
GO

-- Sign-in: the users of the database, their settings and the database version that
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
-- 2 change password (@cParam1 old, @cParam2 new), 3 password expiry, 6 days until expiry; modes
-- 2, 3 and 6 are of the signed-in login. Answers result (negative = refused, message shown; mode 6
-- the days) and message, from the state of the login's password (pwl_state: a
-- locked login, the day its password expires; a login without a row is neither).
CREATE PROCEDURE admin_check_pwl @nMode int, @cParam1 varchar(128) = NULL, @cParam2 varchar(128) = NULL AS
DECLARE @cLogin varchar(128) = CASE WHEN @nMode = 1 THEN @cParam1 ELSE @__login END
DECLARE @nLocked int = ifnull((SELECT locked FROM pwl_state WHERE login = @cLogin), 0)
DECLARE @nDays int = (SELECT CAST(julianday(expires) - julianday(date('now', 'localtime')) AS int) FROM pwl_state WHERE login = @cLogin)
DECLARE @nOldOk int = (SELECT count(*) FROM stub_logins WHERE name = @cLogin AND password = @cParam1)
UPDATE stub_logins SET password = @cParam2 WHERE @nMode = 2 AND @nOldOk = 1 AND name = @cLogin;
SELECT CASE WHEN @nMode = 6 THEN ifnull(@nDays, 0) WHEN @nMode = 2 AND @nOldOk = 0 THEN -1
    WHEN @nMode = 1 AND @nLocked = 1 THEN -1 WHEN @nMode IN (1, 3) AND @nDays < 0 THEN -2 ELSE 0 END AS result,
  CASE WHEN @nMode = 2 AND @nOldOk = 0 THEN 'Неверно указан старый пароль.' WHEN @nMode = 2 THEN 'Пароль изменен.'
    WHEN @nMode = 1 AND @nLocked = 1 THEN 'Учетная запись ' || @cLogin || ' заблокирована. Обратитесь к администратору.'
    WHEN @nMode IN (1, 3) AND @nDays < 0 THEN 'Срок действия пароля пользователя ' || @cLogin || ' истек. Обратитесь к администратору.'
    ELSE '' END AS message
GO

-- Procurement registration and guest sign-in: FormLoginAdd.aspx, UserRegister.aspx,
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
INSERT INTO s_corr_app (link_up, object, value)
SELECT link, obj_id('COLUMN_DICT_POSTGZ_LOG'), @cLogin FROM gzw_users WHERE link = (SELECT max(link) FROM gzw_users WHERE login = @cLogin);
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

-- Sign-in rules: a SQL Server login that is not a user of the Budget-KS database.
INSERT INTO stub_logins VALUES ('nouser', 'nouser');
-- FormChoiceDocCode: the documents that a service mode applies to, of which the user
-- chooses one (EXECUTE_SERVICE_MODES called with the mode code alone answers obj_name, obj_code).
CREATE TABLE service_mode_objects (mode_code varchar(100) NOT NULL, obj_code varchar(100) NOT NULL, obj_name nvarchar(255) NOT NULL, sort int NOT NULL);
INSERT INTO service_mode_objects VALUES ('PAY_ORDER_CREATE', 'DOC_PAY_ORDER', 'Платежное поручение', 1);
INSERT INTO service_mode_objects VALUES ('PAY_ORDER_CREATE', 'DOC_CASH_ORDER', 'Заявка на кассовый расход', 2);
GO

-- (EXECUTE_SERVICE_MODES answers these with the signing modes, further on.)

-- FormExLimitRospis: the budget list (роспись) by quarters, and the limit calculation
-- BR_GEN_LBO that answers its protocol: the quarter's sum at the given percent, over the accounts
-- the page put into #temptable1 (all when it put none). The empty table of that name stands for the
-- #table the page did not make (a #table of the connection hides it).
CREATE TABLE "#temptable1" (link int);
CREATE TABLE br_rospis (link int PRIMARY KEY, account int NOT NULL, item int NOT NULL, quarter int NOT NULL, summa money NOT NULL);
INSERT INTO br_rospis VALUES (1, 40, 7, 1, 1000.00);
INSERT INTO br_rospis VALUES (2, 41, 7, 1, 500.00);
INSERT INTO br_rospis VALUES (3, 40, 8, 2, 800.00);
GO

CREATE PROCEDURE BR_GEN_LBO @nMode int, @DocPeriod int, @FullRecalc int, @UseChanges int, @Round int, @Percent int, @Date varchar(30), @DateDoc varchar(30), @TableAccounts varchar(30) = NULL, @TableItems varchar(30) = NULL AS
SELECT 'Лимиты на ' || @Date || ': строк ' || count(*) || ', сумма ' || printf('%.2f', ifnull(sum(summa), 0) * @Percent / 100.0) AS protocol
FROM br_rospis WHERE quarter = @DocPeriod + 1 AND (NOT EXISTS (SELECT 1 FROM #temptable1) OR account IN (SELECT link FROM #temptable1))
GO


-- pda.AccStateList: documents of a class listed by LIST (link, name).
CREATE TABLE list_documents (obj_code varchar(64) NOT NULL, link int NOT NULL, name nvarchar(255) NOT NULL);
INSERT INTO list_documents VALUES ('DOCUMENTS_ACCSTATE', 101, 'Состояние лицевых счетов');
INSERT INTO list_documents VALUES ('DOCUMENTS_ACCSTATE', 102, 'Остатки на счетах');
GO

-- (LIST answers these; its body serves the other lists too, further on.)

-- Dictionary (type=acc) and pda.AccState: accounts with their correspondents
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

-- pda.AccState: the state of the accounts put into Sys_Control_Corr_Acc under a RID
-- (AccStateShow with @RID: rows up to @cEndDate), and the fields of the table (without @RID).
CREATE TABLE Sys_Control_Corr_Acc (rid uniqueidentifier NOT NULL, account int, baccount int, corr int);
CREATE TABLE acc_state (account int NOT NULL, ddate varchar(8) NOT NULL, doc nvarchar(255) NOT NULL, sum_in money NOT NULL, sum_out money NOT NULL);
INSERT INTO acc_state VALUES (11, '20251110', 'Остаток на начало', 1500.5, 0);
INSERT INTO acc_state VALUES (11, '20251120', 'Платёжное поручение 7', 0, 250.25);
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

-- pda.SumItemization: the documents behind a sum of the control panel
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

-- report.aspx: objects of the system (s_objects, read also by dbo.obj_id, which the
-- stand-in rewrites to a lookup here), the report objects and user filters (object_var), their
-- property values (object_var_values) and records (object_var_records); report 1001 is a
-- query report (SQUERY_) without settings or filters.
CREATE TABLE s_objects (link int PRIMARY KEY, code varchar(64) NOT NULL COLLATE NOCASE);
INSERT INTO s_objects VALUES (1, 'SQUERY_PAYMENTS');
INSERT INTO s_objects VALUES (2, 'SQUERY_FILTER');
INSERT INTO s_objects VALUES (3, 'SQUERY_OTBOR');
INSERT INTO s_objects VALUES (4, 'SQUERY_USER_OTBOR');
INSERT INTO s_objects VALUES (5, 'SQUERY_OTBOR_CHECK');
INSERT INTO s_objects VALUES (6, 'SQUERY_OTBOR_VALUE');
INSERT INTO s_objects VALUES (7, 'SQUERY_LINK_TREE');
INSERT INTO s_objects VALUES (8, 'SQUERY_USER_VARIANT');
CREATE TABLE object_var (link INTEGER PRIMARY KEY AUTOINCREMENT, object int NOT NULL, name nvarchar(255), orders int, users int, link_self int, link_state int);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1001, 1, 'Платежи за период', 1, 0, NULL, NULL);
CREATE TABLE object_var_values (link_up int NOT NULL, property int NOT NULL, value nvarchar(255), users int);
CREATE TABLE object_var_records (link_up int NOT NULL, record int NOT NULL);
GO

-- The objects of a report with the user's filter (obj_code, link, name, orders, link_self,
-- link_state, users, class_code: the class of the object's code, code) and their property values
-- (link_up, property, value, prop_code, users: report.aspx's applyVariant reads them by position),
-- the report's own too; the report itself too where its object has a class.
CREATE PROCEDURE m_get_squery_objects @nLink int, @nUser int AS
SELECT s.code AS obj_code, ov.link, ov.name, ov.orders, ov.link_self, ov.link_state, ov.users,
  (SELECT class FROM obj_classes WHERE code = s.code) AS class_code, s.code AS code
FROM object_var ov JOIN s_objects s ON s.link = ov.object
WHERE (ov.link = @nLink AND EXISTS (SELECT 1 FROM obj_classes WHERE code = s.code))
  OR ov.link_self = @nLink OR ov.link_self IN (SELECT link FROM object_var WHERE link_self = @nLink AND users = @nUser)
ORDER BY ov.orders;
SELECT v.link_up, v.property, v.value, s.code AS prop_code, v.users
FROM object_var_values v JOIN s_objects s ON s.link = v.property JOIN object_var ov ON ov.link = v.link_up
WHERE ov.link = @nLink OR ov.link_self = @nLink OR ov.link_self IN (SELECT link FROM object_var WHERE link_self = @nLink AND users = @nUser)
GO
-- FormOperationTree: the operations tree; a row's children are the rows whose LINK_SELF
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

-- FormUserInfo: the accounts of the signed-in user's correspondent (corr_user_data())
-- and the counts of documents by status (DOCS_INFO; with @cModeCode the status text of that mode).
CREATE TABLE IF NOT EXISTS corr_user_accounts (login nvarchar(128), caccount varchar(20), corr_n nvarchar(254), ccorr varchar(12));
INSERT INTO corr_user_accounts VALUES ('budget', '40204810000000000001', 'Управление образования', '7701000001');
INSERT INTO corr_user_accounts VALUES ('budget', '40204810000000000001', 'Управление образования', '7701000001');
INSERT INTO corr_user_accounts VALUES ('budget', '40204810000000000002', 'Управление образования', '7701000001');
-- director: a row without an account beside the accounts (user_corr further on).
INSERT INTO corr_user_accounts VALUES ('director', NULL, 'Администрация района', '7701000003');
INSERT INTO corr_user_accounts VALUES ('director', '40204810000000000005', 'Администрация района', '7701000003');
INSERT INTO corr_user_accounts VALUES ('director', '40204810000000000005', 'Администрация района', '7701000003');
INSERT INTO corr_user_accounts VALUES ('director', '40204810000000000006', 'Администрация района', '7701000003');
GO

GO

CREATE TABLE IF NOT EXISTS docs_info_rows (mode_code varchar(50), msg nvarchar(254), count int);
INSERT INTO docs_info_rows VALUES ('NEW', 'Новые', 3);
INSERT INTO docs_info_rows VALUES ('SENT', 'Отправленные', 12);
GO

CREATE PROCEDURE DOCS_INFO @cModeCode varchar(50) = '', @cParam1 varchar(254) = '' AS
SELECT msg, count, mode_code FROM docs_info_rows WHERE @cModeCode = '' OR mode_code = @cModeCode
GO

-- FormInfoPortalDetailNew: the full text of a news item (EDIT of object BLOCK_NEWS).
CREATE TABLE IF NOT EXISTS block_news (LINK int PRIMARY KEY, MSG nvarchar(254), FULLMSG ntext);
INSERT INTO block_news VALUES (1, 'Обновление', 'Сервер обновлён до версии 13.1.');
GO

-- eod_fin_src_stateGrid (FormStateAnaliticHistory): the history of a document's states
-- (GZW_CHANGE_DOC_MODE @cMode='get'): the document's head, then its changes, LINK first.
CREATE TABLE IF NOT EXISTS gzw_doc_mode_history (LINK int PRIMARY KEY, DOC_LINK int, DATE_CHANGE datetime, STATE_OLD nvarchar(100), STATE_NEW nvarchar(100), USER_NAME nvarchar(128), NOTE nvarchar(254));
INSERT INTO gzw_doc_mode_history VALUES (701, 70, '2026-03-02 10:15:00', 'Черновик', 'На согласовании', 'budget', '');
INSERT INTO gzw_doc_mode_history VALUES (702, 70, '2026-03-03 16:40:00', 'На согласовании', 'Утверждён', 'admin', 'Подписан');
GO

CREATE PROCEDURE GZW_CHANGE_DOC_MODE @nLink int, @cMode varchar(20) = 'get', @cComment nvarchar(254) = NULL AS
SELECT DOC_LINK AS LINK, count(*) AS CHANGES FROM gzw_doc_mode_history WHERE DOC_LINK = @nLink AND @cMode = 'get' GROUP BY DOC_LINK
SELECT LINK, DATE_CHANGE, STATE_OLD, STATE_NEW, USER_NAME, NOTE FROM gzw_doc_mode_history WHERE DOC_LINK = @nLink AND @cMode = 'get' ORDER BY LINK
GO
-- Go.aspx, ChoiceComplexes.aspx: settings of objects, the value of a property of an
-- object for a user (user_id 0 = the signed-in user's own, -1 = the common value), read by
-- get_val_1 and the scalar dbo.get_val, written by set_val. (The same table as the
-- pda.ControlPanel block.)
CREATE TABLE obj_prop_values (obj varchar(100) NOT NULL, prop varchar(100) NOT NULL, user_id int NOT NULL,
  value nvarchar(4000) NULL, PRIMARY KEY (obj, prop, user_id));
GO

INSERT INTO obj_prop_values VALUES ('NASTR_USER_COMPLEX_MASK', 'INT_VALUE', -1, '4');
INSERT INTO obj_prop_values VALUES ('NASTR_SHOW_COMPLEX_CHOICE', 'CASE_VALUE', -1, '2#Да#Нет');
INSERT INTO obj_prop_values VALUES ('NASTR_RASH_DATE', 'DATE_VALUE', -1, '20261201');
INSERT INTO obj_prop_values VALUES ('NASTR_BEGIN_DATE', 'DATE_VALUE', -1, '20260101');
INSERT INTO obj_prop_values VALUES ('NASTR_END_DATE', 'DATE_VALUE', -1, '20261231');
INSERT INTO obj_prop_values VALUES ('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', -1, '0');
INSERT INTO obj_prop_values VALUES ('NASTR_REG_IS_ECP', 'CASE_VALUE', -1, '0');
GO

-- (get_val_1, dbo.get_val and set_val over this table are further on.)

-- ControlSVLBO.aspx, A_FormECPinfo.aspx: web_temp_collection over the links that the page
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

-- FormFailDocument: @nMode=2 rejects the documents whose links the page put into its
-- #temptable, with the reason @cText, and answers the protocol. The empty table of that name stands
-- for the #table the caller did not make.
CREATE TABLE IF NOT EXISTS "#temptable" (link int);
CREATE TABLE doc_fail_reasons (link int NOT NULL, reason nvarchar(1000) NOT NULL);
GO

CREATE PROCEDURE web_temp_collection @nMode int, @cTable varchar(100), @cSqlTable varchar(100) = NULL,
  @cObjCode varchar(100) = NULL, @cTextOut varchar(1000) = NULL OUTPUT, @cText varchar(1000) = NULL AS
IF @nMode IN (4, 7)
SET @cTextOut = '&Подписал&Дата подписи'
IF @nMode IN (4, 7)
SELECT t.link AS link, c.account AS ACCOUNT, c.result AS RESULT FROM svlbo_control c JOIN #iia_temp_link_table t ON t.link = c.link WHERE @nMode = 7
UNION ALL
SELECT t.link, e.signer, e.sign_date FROM ecp_signatures e JOIN #temp_link_table t ON t.link = e.link WHERE @nMode = 4 AND e.obj_code = @cObjCode
ORDER BY 1
IF @nMode = 2
INSERT INTO doc_fail_reasons SELECT link, @cText FROM #temptable
IF @nMode = 2
SELECT link AS LINK, 'Забракован: ' || @cText AS RESULT FROM #temptable ORDER BY link
IF @nMode = 3
SELECT t.link AS link, CAST(t.link AS varchar(20)) AS number, r.reason AS text FROM doc_fail_reasons r JOIN #iia_temp_link_table t ON t.link = r.link ORDER BY 1
GO

-- A_FormECPinfo.aspx: schemas of objects: the fields (WEB_GET_DOC_FIELD_COLUMNS, columns
-- as DocumentEditSchemaAdapter reads them) and the settings (WEB_GET_DOC_SETTINGS: prop_code, value).
CREATE TABLE web_doc_fields (doc_code varchar(100) NOT NULL, CLASS_NAME varchar(50), OBJ_CODE varchar(100), FIELD_ALIAS varchar(100),
  FIELD_KEY varchar(100), FIELD_DATA varchar(100), TITLE nvarchar(200), ASPTYPE varchar(50), VISIBLE varchar(1));
CREATE TABLE web_doc_settings (obj_code varchar(100) NOT NULL, prop_code varchar(100) NOT NULL, value nvarchar(4000));
INSERT INTO web_doc_settings VALUES ('DOC_ECP', 'SQL_TABLE_NAME', 'doc_ecp');
INSERT INTO web_doc_settings VALUES ('DOC_ECP', 'TITLE', 'Документ с подписями');
GO

CREATE PROCEDURE WEB_GET_DOC_FIELD_COLUMNS @obj_code varchar(200), @prop_list varchar(2000) = NULL, @cClass varchar(100) = NULL, @cWhere varchar(2000) = NULL AS
SELECT CLASS_NAME, OBJ_CODE, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, TITLE, ASPTYPE, VISIBLE,
  (SELECT m.method FROM web_doc_field_methods m WHERE m.doc_code = f.doc_code AND m.obj_code = f.OBJ_CODE) AS CONTROL_DICT_METHOD
FROM web_doc_fields f WHERE doc_code = @obj_code
GO

-- GetListPages.aspx: the movement on the accounts picked in the account state form
-- (ACC_STATE_MOVE: @LinkVar the account), one row a document.
CREATE TABLE acc_state_move (link int PRIMARY KEY, account int NOT NULL, date datetime NOT NULL, note nvarchar(200), summa money);
INSERT INTO acc_state_move VALUES (1, 7, '2026-01-12 00:00:00', 'Поступление', 1500.00);
INSERT INTO acc_state_move VALUES (2, 7, '2026-01-13 00:00:00', 'Выплата', -250.50);
INSERT INTO acc_state_move VALUES (3, 8, '2026-01-13 00:00:00', 'Другой счет', 10.00);
GO

CREATE PROCEDURE ACC_STATE_MOVE @ObjCode varchar(100), @LinkVar varchar(20) = NULL, @Grp int = 0, @Field varchar(100) = NULL, @RID varchar(100) = NULL AS
SELECT link, date, note, summa FROM acc_state_move WHERE account = @LinkVar ORDER BY link
GO

-- GetListPages.aspx: the toolbar of the account movement list (WEB_GET_TOOLBAR: the
-- buttons in order, then the user's access mask on the object).
CREATE TABLE web_toolbar_buttons (obj_code varchar(100) NOT NULL, ord int NOT NULL, code varchar(100) NOT NULL, parent_code varchar(100),
  name nvarchar(200) NOT NULL, image varchar(100), plugin varchar(200), style varchar(50), access int, gate_code varchar(100));
INSERT INTO web_toolbar_buttons VALUES ('ACC_STATE_MOVE', 1, 'TB_REFRESH', '', 'Обновить', 'refresh', 'RefreshList()', 'Button', 0, '');
INSERT INTO web_toolbar_buttons VALUES ('ACC_STATE_MOVE', 2, 'TB_EXCEL', '', 'Выгрузить в Excel', 'excel', 'ExportExcel()', 'Button', 1, '');
GO

-- The mask is the signed-in login's on the object (web_toolbar_access), else
-- that of every login (user_name ''), else every right (no rights set on the object).
CREATE PROCEDURE WEB_GET_TOOLBAR @cObjCode varchar(100), @nVisible int = NULL, @nVarLink int = NULL AS
SELECT code, parent_code, name, image, plugin, style, access, gate_code FROM web_toolbar_buttons WHERE obj_code = @cObjCode ORDER BY ord;
SELECT ifnull((SELECT access_mask FROM web_toolbar_access WHERE obj_code = @cObjCode AND user_name = @__login),
  ifnull((SELECT access_mask FROM web_toolbar_access WHERE obj_code = @cObjCode AND user_name = ''), 65535)) AS access_mask
GO
-- Printing pages of DocumentPrinting: izm_dog, rasshifr_dog, lim_bo, izm_lim_bo.
-- Object properties read by dbo.get_val(object, property, user): the print procedure of a
-- document class (PRINT_SELECT_RECORDS_SQL, "[m.TempTable]" stands for the #table of the selected
-- links), the footer template (NASTR_XL_FOOTER) and the signers' settings.
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_DOG', 'PRINT_SELECT_RECORDS_SQL', -1, 'exec print_bo_contracts ''[m.TempTable]''');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_DOG', 'NASTR_XL_FOOTER', -1, 'Исполнитель USER_DOL USER_FIO, тел. USER_PHONE. Заместитель главного бухгалтера ZAM_BUH_FIO');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_RASSHIFR_DOG', 'PRINT_SELECT_RECORDS_SQL', -1, 'print_bo_contracts ''[m.TempTable]''');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_RASSHIFR_DOG', 'NASTR_XL_FOOTER', -1, 'Главный бухгалтер BUH_FIO');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_LIM_BO', 'PRINT_SELECT_RECORDS_SQL', -1, 'print_lim_bo ''[m.TempTable]''');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_LIM_BO', 'NASTR_XL_FOOTER', -1, 'Руководитель BOSS_FIO');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_LIM_BO', 'PRINT_SELECT_RECORDS_SQL', -1, 'print_lim_bo ''[m.TempTable]''');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_LIM_BO', 'NASTR_XL_FOOTER', -1, 'Руководитель BOSS_FIO');
INSERT INTO obj_prop_values VALUES ('NASTR_REPORT_USER_MAKER', 'CHAR_VALUE', -1, 'Петрова А.С.');
INSERT INTO obj_prop_values VALUES ('NASTR_REPORT_USER_DOL', 'CHAR_VALUE', -1, 'бухгалтер');
INSERT INTO obj_prop_values VALUES ('NASTR_REPORT_USER_PHONE', 'CHAR_VALUE', -1, '22-33-44');
INSERT INTO obj_prop_values VALUES ('NASTR_REPORT_BUH_NAME', 'CHAR_VALUE', -1, 'Сидорова Е.В.');
INSERT INTO obj_prop_values VALUES ('NASTR_REPORT_ZAM_BUH_NAME', 'CHAR_VALUE', -1, 'Орлова Н.П.');
INSERT INTO obj_prop_values VALUES ('NASTR_REPORT_BOSS_NAME', 'CHAR_VALUE', -1, 'Кузнецов И.И.');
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
INSERT INTO s_objects VALUES (7703078, 'COLUMN_DOC_7703078_MONTH');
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

-- SETTINGSWORKPERIOD.aspx: the year and period the user works in, all periods or one.
CREATE TABLE rn_view_period (year int NOT NULL, period int NOT NULL, all_periods bit NOT NULL);
INSERT INTO rn_view_period VALUES (2026, 3, 0);
GO

CREATE PROCEDURE RN_GET_VIEW_PERIOD @iYear int OUTPUT, @iPeriod int OUTPUT, @bAllPeriod bit OUTPUT AS
SELECT @iYear = year, @iPeriod = period, @bAllPeriod = all_periods FROM rn_view_period
GO

CREATE PROCEDURE RN_SET_VIEW_PERIOD @iYear int, @iPeriod int, @bAllPeriod bit AS
UPDATE rn_view_period SET year = @iYear, period = @iPeriod, all_periods = @bAllPeriod
GO

-- doc_eod_save.aspx: the text of the documents to send (web_eod_form_text over the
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

-- The signing key id of the signed-in login (user_keys; none: the page asks for
-- the password); @nMode 0 the current key.
CREATE FUNCTION getUserKeyId @nMode int AS
SELECT key_id FROM user_keys WHERE user_name = @__login AND @nMode = 0
GO

-- App_Code/WebSigner: the links of a service mode and its parameters (dbo.SYS_LINK and
-- dbo.sys_values by request id, cleared by SYS_LINK_DELETE and SYS_VALUES_DELETE), the texts that
-- EXECUTE_SERVICE_MODES answers in mode EDS_GETTEXT (link, text, template, level; then the extra
-- values link, orders, code, value), the signatures that DocumentAdapter.Sign hands to EDS_SAVE
-- through SYS_EDS and SYS_EDS_VALUES, and the saved signatures that mode EDS_DELETE removes.
CREATE TABLE SYS_LINK (link int NOT NULL, rid varchar(36) NOT NULL);
GO

CREATE TABLE sys_values (rid varchar(36) NOT NULL, code varchar(50) NOT NULL, [varchar] nvarchar(4000) NULL);
GO

CREATE PROCEDURE SYS_LINK_DELETE @RID varchar(36) AS
DELETE FROM SYS_LINK WHERE rid = @RID
GO

CREATE PROCEDURE SYS_VALUES_DELETE @RID varchar(36) AS
DELETE FROM sys_values WHERE rid = @RID
GO

CREATE TABLE eds_text (doc_code varchar(50) NOT NULL, link int NOT NULL, text nvarchar(4000) NOT NULL, template int NOT NULL, level int NULL);
INSERT INTO eds_text VALUES ('DOCUMENTS_PP', 1, 'Платёжное поручение № 15 на сумму 1200.00', 3, 1);
INSERT INTO eds_text VALUES ('DOCUMENTS_PP', 2, 'Платёжное поручение № 16 на сумму 45.50', 3, NULL);
GO

CREATE TABLE eds_text_values (doc_code varchar(50) NOT NULL, link int NOT NULL, orders int NOT NULL, code varchar(50) NOT NULL, value nvarchar(255) NULL);
INSERT INTO eds_text_values VALUES ('DOCUMENTS_PP', 1, 1, 'SUMMA', '1200.00');
INSERT INTO eds_text_values VALUES ('DOCUMENTS_PP', 1, 2, 'NUM', '15');
GO

CREATE TABLE SYS_EDS (rid varchar(36) NOT NULL, link int NOT NULL, sign ntext NULL, text ntext NULL, template int NULL, level int NULL, serial varchar(100) NULL, cn nvarchar(255) NULL);
GO

CREATE TABLE SYS_EDS_VALUES (rid varchar(36) NOT NULL, link int NOT NULL, orders int NOT NULL, code varchar(50) NULL, value nvarchar(255) NULL);
GO

CREATE TABLE eds_signatures (doc_code varchar(50) NOT NULL, link int NOT NULL, sign ntext NULL, text ntext NULL, template int NULL, level int NULL, serial varchar(100) NULL, cn nvarchar(255) NULL);
GO

CREATE TABLE eds_signature_values (doc_code varchar(50) NOT NULL, link int NOT NULL, orders int NOT NULL, code varchar(50) NULL, value nvarchar(255) NULL);
GO

-- Service modes over the links of @RID: EDS_GETTEXT answers the texts (with the analitic code of
-- sys_values @RID added, when there is one) and their extra values; EDS_DELETE removes the saved
-- signatures and answers its protocol.
-- A mode of FormChoiceDocCode answers its documents (OBJ_NAME, OBJ_CODE) in the first result set,
-- beside the texts of EDS_GETTEXT.
CREATE PROCEDURE EXECUTE_SERVICE_MODES @cDocCode varchar(50) = NULL, @cModeCode varchar(50), @RID varchar(36) = NULL, @PRID varchar(36) = NULL AS
SELECT * FROM (SELECT obj_name AS OBJ_NAME, obj_code AS OBJ_CODE, NULL AS link, NULL AS text, NULL AS template, NULL AS level
FROM service_mode_objects WHERE mode_code = @cModeCode ORDER BY sort)
UNION ALL
SELECT * FROM (SELECT NULL AS OBJ_NAME, NULL AS OBJ_CODE, t.link AS link, t.text || ifnull((SELECT ' ' || v.[varchar] FROM sys_values v WHERE v.rid = @RID AND v.code = 'ANALIT_CODE'), '') AS text, t.template AS template, t.level AS level
FROM eds_text t JOIN SYS_LINK l ON l.link = t.link AND l.rid = @RID
WHERE t.doc_code = @cDocCode AND @cModeCode = 'EDS_GETTEXT' ORDER BY t.link)
SELECT v.link AS link, v.orders AS orders, v.code AS code, v.value AS value
FROM eds_text_values v JOIN SYS_LINK l ON l.link = v.link AND l.rid = @RID
WHERE v.doc_code = @cDocCode AND @cModeCode = 'EDS_GETTEXT' ORDER BY v.link, v.orders
SELECT 'Удаление ЭЦП' AS xmlheader, l.link AS link, (SELECT count(*) FROM eds_signatures s WHERE s.doc_code = @cDocCode AND s.link = l.link) AS deleted
FROM SYS_LINK l WHERE l.rid = @RID AND @cModeCode = 'EDS_DELETE' ORDER BY l.link
DELETE FROM eds_signatures WHERE @cModeCode = 'EDS_DELETE' AND doc_code = @cDocCode AND link IN (SELECT link FROM SYS_LINK WHERE rid = @RID)
GO

-- Saves the signatures of @RID and answers the protocol: link, owner, serial, extra values.
CREATE PROCEDURE EDS_SAVE @cDocCode varchar(50), @RID varchar(36) AS
SELECT 'Подписание ЭЦП' AS xmlheader, e.link AS link, e.cn AS cn, e.serial AS serial,
  (SELECT count(*) FROM SYS_EDS_VALUES v WHERE v.rid = @RID AND v.link = e.link) AS [values]
FROM SYS_EDS e WHERE e.rid = @RID ORDER BY e.link
INSERT INTO eds_signatures (doc_code, link, sign, text, template, level, serial, cn)
SELECT @cDocCode, link, sign, text, template, level, serial, cn FROM SYS_EDS WHERE rid = @RID
INSERT INTO eds_signature_values (doc_code, link, orders, code, value)
SELECT @cDocCode, link, orders, code, value FROM SYS_EDS_VALUES WHERE rid = @RID
GO

-- App_Code/WebSigner: a document of the images table (SqlTable IMAGES), whose text in
-- EDS_GETTEXT is the path of its file on the file transfer service (stubs/UploadService).
INSERT INTO eds_text VALUES ('DOCUMENTS_IMG', 3, 'budget/scan.txt', 1, 2);
GO

-- Platezhka.aspx: payment orders (DOCUMENTS_0401002) printed from their print
-- procedure and the print settings of the document class.
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'PRINT_SELECT_RECORDS_SQL', -1, 'print_payment_orders ''[m.TempTable]''');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_CODE_PL', -1, '0');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_VALUE_PL', -1, '0');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_VIEW_OPER', -1, '01');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_LONG_YEAR', -1, '1');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_PAD_KOP', -1, '1');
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

-- documentpr14.aspx: a payment request printed on the page (DOCUMENTS_PR14); the
-- documents (rem1), their lines with budget codes (rem2, rem3, S_KBK, rem2_app: none here, so
-- the note of budget codes is empty).
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_PR14', 'PRINT_SELECT_RECORDS_SQL', -1, 'print_pr14 ''[m.TempTable]''');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_PR14', 'NASTR_LONG_YEAR', -1, '1');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_PR14', 'NASTR_PAD_KOP', -1, '1');
GO

CREATE TABLE rem1 (link int PRIMARY KEY, corr int);
INSERT INTO rem1 VALUES (901, NULL);
INSERT INTO rem1 VALUES (29101, NULL);
GO

CREATE TABLE rem2 (link int PRIMARY KEY, link_up int NOT NULL, summa money);
CREATE TABLE rem3 (link_up int NOT NULL, DEPARTMENT int, DIVISION int, TARGET_ITEM int, EXPEND int, ITEM int, ADD_BK int, INCOME int);
CREATE TABLE S_KBK (LINK int PRIMARY KEY, code varchar(20));
CREATE TABLE rem2_app (link_up int NOT NULL, object int NOT NULL, value nvarchar(200));
GO

CREATE TABLE print_pr14 (link int PRIMARY KEY, number varchar(20), date datetime, summa money, inn varchar(12), cppu varchar(9),
  caccount2 varchar(20), caccount2l varchar(20), bank2_n nvarchar(200), bank2_city nvarchar(100), bank2_bic varchar(9), bank2_ks varchar(20));
INSERT INTO print_pr14 VALUES (901, '14', '2026-05-20 00:00:00', 2750.25, '7701234567', '770101001', NULL, '', 'ОАО Банк', 'Москва', '044525225', '30101810400000000225');
INSERT INTO print_pr14 VALUES (29101, '15', NULL, 2750.25, '7701234567', '770101001', NULL, '', 'ОАО Банк', 'Москва', '044525225', '30101810400000000225');
GO

CREATE PROCEDURE print_pr14 @cTable varchar(100) AS
SELECT d.* FROM print_pr14 d JOIN @cTable t ON t.link = d.link ORDER BY t.REC_ORDER
GO

-- Maps.aspx: the map of districts (REPORT_SVOD_MAP) and the dictionary of districts it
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

-- An object by its code or link (@cCode) or by the identifier of a navigator node (@id: its code or link).
CREATE PROCEDURE obj @cCode varchar(64) = NULL, @id varchar(64) = NULL AS
SELECT o.link AS LINK, o.code AS CODE, m.name AS NAME, m.link_class AS LINK_CLASS FROM s_objects o LEFT JOIN map_objects m ON m.link = o.link
WHERE o.code = @cCode OR CAST(o.link AS varchar(64)) = @cCode OR o.code = @id OR CAST(o.link AS varchar(64)) = @id
GO

INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'DICTIONARY', -1, 'DICTIONARY_RAION');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'FIELD_COLOR', -1, 'COLOR');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'GET_MAP_INFO', -1, 'map_raion_info');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'LINKED_OBJECT_CODE', -1, 'REPORT_SVOD');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'MAP_CLIENT', -1, '/images/map_raion.bmp');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'MAP_SERVER', -1, '/images/map_raion.bmp');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'TITLE', -1, 'Карта районов');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD_MAP', 'CLOSE_CODE', -1, 'LINK_DOC');
INSERT INTO obj_prop_values VALUES ('DICTIONARY_RAION', 'SELECT_RECORDS_METHOD_SQL', -1, 'select NAME_ORG, COLOR, LINK_DOC from map_raions order by LINK_DOC');
GO

CREATE TABLE map_raions (LINK_DOC int PRIMARY KEY, NAME_ORG nvarchar(100) NOT NULL, COLOR int NOT NULL, INFO nvarchar(200) NOT NULL);
INSERT INTO map_raions VALUES (1, 'Северный район', 16711680, 'Северный район: 12 учреждений');
INSERT INTO map_raions VALUES (2, 'Южный район', 32768, 'Южный район: 7 учреждений');
GO

CREATE PROCEDURE map_raion_info @varKSiColor int AS
SELECT INFO FROM map_raions WHERE COLOR = @varKSiColor
GO

-- Functions: a block "CREATE FUNCTION name (@a type, ...) AS SELECT ..." (no RETURNS, no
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

-- Procurement registration: the supplier's login (s_corr_app, column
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

-- Reference settings (ObjSettingsAdapter.SaveRefer as UserSettingsRefLogic.SaveRefers):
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

-- Contract passport (Form_ContractPassport.aspx): GZW_CONTRACT_INFO_FULL answers one row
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
GO

-- FormMapInpayments.2 (SelectOtrasl): the branches of the economy that the inpayments
-- chart of FormMapInpayments is drawn for (its "otrasl" parameter: ids joined by ';').
CREATE TABLE IF NOT EXISTS otrasl (id int PRIMARY KEY, name nvarchar(254));
INSERT INTO otrasl VALUES (1, 'Сельское хозяйство');
INSERT INTO otrasl VALUES (2, 'Обрабатывающие производства');
INSERT INTO otrasl VALUES (3, 'Строительство');
GO

-- FormSmartExport: export of documents by an exchange protocol (web_eod_export): the
-- files written (filename, text), then the protocol (xmlheader = its title) of the documents whose
-- links were passed in @cLinks (comma separated).
CREATE TABLE IF NOT EXISTS eod_export_docs (obj_code varchar(100), link int, number varchar(50), summa decimal(18,2));
INSERT INTO eod_export_docs VALUES ('DOCUMENTS_PP', 11, '101', 1500.00);
INSERT INTO eod_export_docs VALUES ('DOCUMENTS_PP', 12, '102', 250.50);
INSERT INTO eod_export_docs VALUES ('DOCUMENTS_PP', 13, '103', 99.00);
GO

CREATE PROCEDURE web_eod_export @cObjCode varchar(100), @cProtocolCode varchar(100), @cLinks varchar(4000), @cComment nvarchar(254) = NULL, @cTarget varchar(254) = NULL AS
SELECT @cProtocolCode || '.txt' AS filename, group_concat(number || ';' || summa, char(13) || char(10)) AS text
FROM eod_export_docs WHERE obj_code = @cObjCode AND instr(',' || @cLinks || ',', ',' || link || ',') > 0 HAVING count(*) > 0
SELECT 'Протокол выгрузки (' || @cComment || ')' AS xmlheader, number AS "Номер", 'выгружен' AS "Результат"
FROM eod_export_docs WHERE obj_code = @cObjCode AND instr(',' || @cLinks || ',', ',' || link || ',') > 0 ORDER BY link
GO

-- FormReportGroup: the grouping fields of a user's report (object_var_tree: link_up =
-- the grouping's link, record = the field's object_var, checked 1 = grouped by, orders = place).
CREATE TABLE IF NOT EXISTS object_var_tree (link INTEGER PRIMARY KEY, link_up int, record int, name nvarchar(254), checked int, orders int);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (2001, 3001, 'Счёт', 1, 1);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (2001, 3002, 'КБК', 0, 2);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (2001, 3003, 'Получатель', 1, 3);
GO

-- FormAdditionRekv: the extra attributes (дополнительные реквизиты) that documents may
-- carry. web_get_extra_attr_schema answers the object's properties, its aliases and, third, the
-- rows of its fields: FIELD_DATA (column of the document data), TITLE, ASPTYPE, CONTROL_DICT_METHOD.
CREATE TABLE extra_attr_fields (obj_code varchar(100) NOT NULL, field_data varchar(100) NOT NULL, title nvarchar(255) NOT NULL, asptype varchar(50) NOT NULL, control_dict_method nvarchar(1000) NULL);
INSERT INTO extra_attr_fields VALUES ('documents_extra_attr_edit', 'NOTE_EXTRA', 'Примечание к документу', 'textbox', NULL);
INSERT INTO extra_attr_fields VALUES ('documents_extra_attr_edit', 'CONTRACT_NUM', 'Номер договора', 'textbox', NULL);
GO

CREATE PROCEDURE web_get_extra_attr_schema @cObjCode varchar(100) AS
SELECT @cObjCode AS OBJ_CODE;
SELECT @cObjCode AS OBJ_CODE, 'EXTRA' AS ALIAS;
SELECT field_data AS FIELD_DATA, title AS TITLE, asptype AS ASPTYPE, control_dict_method AS CONTROL_DICT_METHOD FROM extra_attr_fields WHERE obj_code = @cObjCode
GO

-- FormDocRelation: the document objects that dbo.obj_id looks up. obj_id reads s_objects
-- (the table of the report.aspx block) in this stand-in, and print_objects where the seed gives obj_id as a function
-- over it: the rows go into both, each made here if no block before made it.
CREATE TABLE IF NOT EXISTS s_objects (link int PRIMARY KEY, code varchar(64) NOT NULL);
INSERT INTO s_objects VALUES (700101, 'DOC_PAY_ORDER');
INSERT INTO s_objects VALUES (700102, 'DOC_CASH_ORDER');
INSERT INTO s_objects VALUES (700103, 'DOCUMENTS_SYS_EVENTS');
CREATE TABLE IF NOT EXISTS print_objects (link int PRIMARY KEY, code varchar(100) NOT NULL COLLATE NOCASE);
INSERT INTO print_objects VALUES (700101, 'DOC_PAY_ORDER');
INSERT INTO print_objects VALUES (700102, 'DOC_CASH_ORDER');
INSERT INTO print_objects VALUES (700103, 'DOCUMENTS_SYS_EVENTS');
GO

-- The documents related to a document (web_get_doc_relation): the tree of the document itself
-- (LINK_SELF NULL) and those made from it; LINK_SELF points at the parent's SORT.
CREATE TABLE doc_relation (doc_link int NOT NULL, sort int NOT NULL, link_self int NULL, name nvarchar(255) NOT NULL, code varchar(100) NOT NULL, link int NOT NULL, image_id varchar(20) NULL, deleted int NULL);
INSERT INTO doc_relation VALUES (101, 1, NULL, 'Заявка на кассовый расход № 3 от 10.01.2025', 'DOC_CASH_ORDER', 101, '12', NULL);
INSERT INTO doc_relation VALUES (101, 2, 1, 'Платежное поручение № 15 от 11.01.2025', 'DOC_PAY_ORDER', 205, '14', NULL);
INSERT INTO doc_relation VALUES (101, 3, 2, 'Выписка № 2 от 12.01.2025', 'DOC_PAY_ORDER', 310, '14', 1);
GO

CREATE PROCEDURE web_get_doc_relation @nLink int, @cObjCode varchar(100) AS
SELECT sort AS SORT, link_self AS LINK_SELF, name AS NAME, code AS CODE, link AS LINK, image_id AS IMAGE_ID, deleted AS DELETED
FROM doc_relation WHERE doc_link = @nLink ORDER BY sort
GO

-- The structure of a document (DOC @cLink): its header and its lines, a table each.
CREATE TABLE doc_struct_head (link int PRIMARY KEY, num varchar(20) NOT NULL, doc_date varchar(10) NOT NULL, summa money NOT NULL);
INSERT INTO doc_struct_head VALUES (101, '3', '10.01.2025', 1500.00);
CREATE TABLE doc_struct_lines (link_up int NOT NULL, kbk varchar(30) NOT NULL, summa money NOT NULL);
INSERT INTO doc_struct_lines VALUES (101, '0102.9900.111', 1000.00);
INSERT INTO doc_struct_lines VALUES (101, '0102.9900.112', 500.00);
GO

CREATE PROCEDURE DOC @cLink int AS
SELECT num AS NUM, doc_date AS DOC_DATE, summa AS SUMMA FROM doc_struct_head WHERE link = @cLink;
SELECT kbk AS KBK, summa AS SUMMA FROM doc_struct_lines WHERE link_up = @cLink
GO

-- The system journal of a document (events_get_info_doc): who did what to it, and when.
CREATE TABLE doc_events (link_doc int NOT NULL, obj int NOT NULL, event_date varchar(20) NOT NULL, user_name nvarchar(128) NOT NULL, event_name nvarchar(255) NOT NULL);
INSERT INTO doc_events VALUES (101, 700102, '10.01.2025 09:15', 'budget', 'Создание');
INSERT INTO doc_events VALUES (101, 700102, '10.01.2025 11:40', 'admin', 'Утверждение');
GO

CREATE PROCEDURE events_get_info_doc @nLinkDoc int, @nObj int AS
SELECT event_date AS DATE_EVENT, user_name AS USER_NAME, event_name AS EVENT FROM doc_events WHERE link_doc = @nLinkDoc AND obj = @nObj ORDER BY event_date
GO

-- FormEdit: the edit form of a document, here the news item of BLOCK_NEWS (EDIT as in the
-- block of FormInfoPortalDetailNew, and taking the @cMode that DocumentAdapter sends), with the schema procedures as in the block of A_FormECPinfo
-- (tables made only where no block before made them, the procedures the same text).
CREATE TABLE IF NOT EXISTS block_news (LINK int PRIMARY KEY, MSG nvarchar(254), FULLMSG ntext);
INSERT OR IGNORE INTO block_news VALUES (1, 'Обновление', 'Сервер обновлён до версии 13.1.');
CREATE TABLE IF NOT EXISTS web_doc_fields (doc_code varchar(100) NOT NULL, CLASS_NAME varchar(50), OBJ_CODE varchar(100), FIELD_ALIAS varchar(100),
  FIELD_KEY varchar(100), FIELD_DATA varchar(100), TITLE nvarchar(200), ASPTYPE varchar(50), VISIBLE varchar(1));
INSERT INTO web_doc_fields VALUES ('BLOCK_NEWS', 'TextBox', 'BLOCK_NEWS', '1', 'LINK', 'FULLMSG', 'Текст новости', 'textbox', '3');
CREATE TABLE IF NOT EXISTS web_doc_settings (obj_code varchar(100) NOT NULL, prop_code varchar(100) NOT NULL, value nvarchar(4000));
INSERT INTO web_doc_settings VALUES ('BLOCK_NEWS', 'TITLE', 'Новость');
INSERT INTO web_doc_settings VALUES ('BLOCK_NEWS', 'SQL_TABLE_NAME', 'block_news');
INSERT INTO web_doc_settings VALUES ('BLOCK_NEWS', 'SQL_EDIT', 'EDIT');
GO

-- The settings answer, second, the aliases of the object's tables (ObjectAliases): one row a table.
CREATE TABLE web_doc_aliases (obj_code varchar(100) NOT NULL, calias varchar(100) NOT NULL, orders int NOT NULL, nosynk int, key_field varchar(100), tab_name varchar(100), link_table varchar(100));
INSERT INTO web_doc_aliases VALUES ('BLOCK_NEWS', 'NEWS', 1, 0, 'LINK', 'block_news', NULL);
GO

CREATE PROCEDURE WEB_GET_DOC_SETTINGS @cObjCode varchar(200) AS
SELECT prop_code, value FROM web_doc_settings WHERE obj_code = @cObjCode;
SELECT calias, orders, nosynk, key_field, tab_name, link_table FROM web_doc_aliases WHERE obj_code = @cObjCode ORDER BY orders
GO

-- The toolbar of the form (as in the block of GetListPages).
CREATE TABLE IF NOT EXISTS web_toolbar_buttons (obj_code varchar(100) NOT NULL, ord int NOT NULL, code varchar(100) NOT NULL, parent_code varchar(100),
  name nvarchar(200) NOT NULL, image varchar(100), plugin varchar(200), style varchar(50), access int, gate_code varchar(100));
INSERT INTO web_toolbar_buttons VALUES ('BLOCK_NEWS', 1, 'button_save', '', 'Сохранить', 'save', 'SaveDocument()', 'Button', 2, '');
INSERT INTO web_toolbar_buttons VALUES ('BLOCK_NEWS', 2, 'button_close', '', 'Закрыть', 'close', 'CloseDocument()', 'Button', 0, '');
GO


-- FormEdit: the user's settings that the form's dates read (get_val_1 and its table as in
-- the block of Go.aspx; the table made only where no block before made it).
CREATE TABLE IF NOT EXISTS obj_prop_values (obj varchar(100) NOT NULL, prop varchar(100) NOT NULL, user_id int NOT NULL,
  value nvarchar(4000) NULL, PRIMARY KEY (obj, prop, user_id));
GO

-- FormEdit, mode copytodraft: the draft object of a document's table (WEB_GET_DRAFT_CODE).
CREATE TABLE web_draft_codes (obj_code varchar(100) NOT NULL, draft_code varchar(100) NOT NULL);
INSERT INTO web_draft_codes VALUES ('BLOCK_NEWS', 'BLOCK_NEWS_DRAFT');
GO

CREATE PROCEDURE WEB_GET_DRAFT_CODE @cObjCode varchar(100) AS
SELECT draft_code FROM web_draft_codes WHERE obj_code = @cObjCode
GO

-- FormDocRelationSysJournal: the system journal of a document. Its records come from the
-- method that the property SELECT_RECORDS_METHOD_SQL of DOCUMENTS_SYS_EVENTS names (dbo.get_val),
-- called "<method> 9, '<link>', Null, <obj_id of the document's code>"; its columns' titles and
-- visibility (VISIBLE & 2) from the schema of DOCUMENTS_SYS_EVENTS. dbo.get_val reads the settings
-- of obj_prop_values.
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_SYS_EVENTS', 'SELECT_RECORDS_METHOD_SQL', -1, 'web_sys_events_records');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'DATE_EVENT', 'Дата события', 'textbox', '3');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'USER_NAME', 'Пользователь', 'textbox', '3');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'EVENT', 'Событие', 'textbox', '3');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'LINK_DOC', 'Документ', 'textbox', '1');
GO

CREATE PROCEDURE web_sys_events_records @nMode int, @cLink varchar(20), @cFilter varchar(1000) = NULL, @nObj int = NULL AS
SELECT link_doc AS LINK_DOC, event_date AS DATE_EVENT, user_name AS USER_NAME, event_name AS EVENT FROM doc_events
WHERE link_doc = @cLink AND obj = @nObj ORDER BY event_date
GO

-- pda.ControlPanel: the navigator's nodes (gate) and their tree (t_gate): the report
-- groups under 'АРМ руководителя PDA' are its children without an object.
CREATE TABLE gate (link int PRIMARY KEY, name nvarchar(255) NOT NULL, object nvarchar(128) NULL);
INSERT INTO gate VALUES (100, 'АРМ руководителя PDA', NULL);
INSERT INTO gate VALUES (101, 'Исполнение бюджета', NULL);
INSERT INTO gate VALUES (102, 'Остатки на счетах', NULL);
INSERT INTO gate VALUES (103, 'Справка', 'HELP');
CREATE TABLE t_gate (parent_id int NOT NULL, child_id int NOT NULL);
INSERT INTO t_gate VALUES (100, 101);
INSERT INTO t_gate VALUES (100, 102);
INSERT INTO t_gate VALUES (100, 103);
GO

-- pda.ControlPanel: the daily figures of the account (document 0512884), one row a date.
CREATE TABLE d0512884 (link int PRIMARY KEY, date datetime NOT NULL, cbaccount varchar(20) NOT NULL,
  baccount int NOT NULL, bcorr int NOT NULL, s_f_in1 money, s_f_out1 money, s_inctgt1 money,
  s_incoth1 money, s_exp1 money, s_incu1 money, s_ofr1 money, s_in1 money, s_inc1 money,
  s_a_exp1 money, s_a_exp money, s_out1 money);
INSERT INTO d0512884 VALUES (1, '2026-01-12 00:00:00', '40201810000000000001', 7, 0, 1000000000, 1100000000,
  200000000, 50000000, 150000000, 0, 0, 1000000000, 250000000, 150000000, 150000000, 1100000000);
INSERT INTO d0512884 VALUES (2, '2026-01-13 00:00:00', '40201810000000000001', 7, 0, 1100000000, 1050000000,
  150000000, 50000000, 250000000, 0, 0, 1100000000, 200000000, 250000000, 250000000, 1050000000);
INSERT INTO d0512884 VALUES (20090, '2025-11-20 00:00:00', '40201810000000000001', 7, 0, 900000000, 950000000,
  100000000, 40000000, 90000000, 0, 0, 900000000, 140000000, 90000000, 90000000, 950000000);
GO

-- The figures: @nMode 0 the rows of the period, @nMode 1 the row @nLink. Of the dynamic where
-- clause @cWhere_Add the stand-in applies the period "R1.DATE between 'b' AND 'e'" (yyyymmdd,
-- dd.mm.yyyy or the stand-in's datetime text); without it, every row. The figures are answered
-- also under the names of pda.ControlPanel's chart links (s_exp ... without the 1).
CREATE PROCEDURE D0512884_SELECT @nMode int = 0, @nLink int = 0, @cWhere_Add varchar(2000) = NULL AS
DECLARE @cRest varchar(2000) = substr(@cWhere_Add, instr(@cWhere_Add, 'between ''') + 9)
DECLARE @cBegin varchar(30) = substr(@cRest, 1, instr(@cRest, '''') - 1)
DECLARE @cEnd varchar(30) = rtrim(substr(@cRest, instr(@cRest, ' AND ''') + 6), '''')
SET @cBegin = CASE WHEN substr(@cBegin, 3, 1) = '.' THEN substr(@cBegin, 7, 4) || substr(@cBegin, 4, 2) || substr(@cBegin, 1, 2) ELSE replace(substr(@cBegin, 1, 10), '-', '') END
SET @cEnd = CASE WHEN substr(@cEnd, 3, 1) = '.' THEN substr(@cEnd, 7, 4) || substr(@cEnd, 4, 2) || substr(@cEnd, 1, 2) ELSE replace(substr(@cEnd, 1, 10), '-', '') END
SELECT *, s_f_out1 AS s_f_out, s_inctgt1 AS s_inctgt, s_incoth1 AS s_incoth, s_exp1 AS s_exp, s_incu1 AS s_incu,
  s_ofr1 AS s_ofr, s_in1 AS s_in, s_inc1 AS s_inc, s_out1 AS s_out FROM d0512884
WHERE (@nMode = 1 AND link = @nLink) OR (@nMode = 0 AND (coalesce(instr(@cWhere_Add, 'between '''), 0) = 0
  OR strftime('%Y%m%d', date) BETWEEN @cBegin AND @cEnd))
GO

-- Settings of objects (pda.ControlPanel and the UserSettings pages): the value of a
-- property of an object for a user (user_id the uid of sysusers, -1 the common value; a call with
-- user 0 means the signed-in user), read by get_val_1, written by set_val and g_adm_change_property
-- (a NULL value resets it); the table is made by the block of Go.aspx.
INSERT OR REPLACE INTO obj_prop_values VALUES ('NASTR_RASH_DATE', 'DATE_VALUE', -1, '20260113');
INSERT OR REPLACE INTO obj_prop_values VALUES ('NASTR_BEGIN_DATE', 'DATE_VALUE', -1, '20260101');
INSERT OR REPLACE INTO obj_prop_values VALUES ('NASTR_END_DATE', 'DATE_VALUE', -1, '20261231');
INSERT OR REPLACE INTO obj_prop_values VALUES ('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', -1, '0');
INSERT OR REPLACE INTO obj_prop_values VALUES ('NASTR_SHOW_DOC_SPISOK', 'CASE_VALUE', -1,
  '1#Текущий месяц#Неделя#Произвольный период#Без ограничения#Текущий квартал#Текущий год');
INSERT OR REPLACE INTO obj_prop_values VALUES ('NASTR_LIST_RECORDS_COUNT', 'INT_VALUE', -1, '500');
INSERT OR REPLACE INTO obj_prop_values VALUES ('NASTR_SERVER_REPORT_MODE', 'CASE_VALUE', -1, '2#HTML#Excel');
GO

CREATE PROCEDURE get_val_1 @obj varchar(100), @prop varchar(100), @userId int = 0 AS
SELECT value FROM obj_prop_values WHERE obj = @obj COLLATE NOCASE AND prop = @prop COLLATE NOCASE
  AND user_id IN (CASE WHEN ifnull(@userId, 0) = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE @userId END, -1)
ORDER BY user_id DESC LIMIT 1
GO

CREATE PROCEDURE set_val @cObj varchar(100), @cProp varchar(100), @nUsers int = 0, @value nvarchar(4000) = NULL AS
DECLARE @nUser int = CASE WHEN ifnull(@nUsers, 0) = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE @nUsers END;
DELETE FROM obj_prop_values WHERE obj = @cObj AND prop = @cProp AND user_id = @nUser;
INSERT INTO obj_prop_values SELECT @cObj, @cProp, @nUser, @value WHERE @value IS NOT NULL
GO

CREATE PROCEDURE g_adm_change_property @obj varchar(100), @prop varchar(100), @value nvarchar(4000) = NULL, @userId int = 0 AS
EXEC set_val @obj, @prop, @userId, @value
GO

-- The function dbo.get_val(obj, prop, user): the value (user NULL = the common value).
CREATE FUNCTION get_val @cObj varchar(100), @cProp varchar(100), @nUsers int = NULL AS
SELECT value FROM obj_prop_values WHERE obj = @cObj COLLATE NOCASE AND prop = @cProp COLLATE NOCASE
  AND user_id IN (CASE WHEN @nUsers = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE ifnull(@nUsers, -1) END, -1)
ORDER BY user_id DESC LIMIT 1
GO

-- UserSettingsRekvizit: the users' own details (full name, post, phone), read by
-- admin_users_groups 'get_users_fio' (@nUserId 0 = the signed-in login, SUSER_SNAME()) and
-- written by admin_edit_user.
CREATE TABLE users_fio (login nvarchar(128) PRIMARY KEY COLLATE NOCASE, fio nvarchar(250) NULL,
  post nvarchar(250) NULL, phone nvarchar(50) NULL);
INSERT INTO users_fio VALUES ('budget', 'Иванова Мария Петровна', 'Главный бухгалтер', '22-33-44');
INSERT INTO users_fio VALUES ('admin', 'Петров Сергей Иванович', 'Администратор', '22-33-45');
GO

CREATE PROCEDURE admin_users_groups @cMode varchar(50), @nUserId int = 0 AS
SELECT fio AS FIO, post AS POST, phone AS PHONE FROM users_fio
WHERE @cMode = 'get_users_fio'
  AND login = (CASE WHEN ifnull(@nUserId, 0) = 0 THEN SUSER_SNAME() ELSE (SELECT name FROM sysusers WHERE uid = @nUserId) END)
GO

CREATE PROCEDURE admin_edit_user @cLoginName nvarchar(128), @Who int = 0, @Fio nvarchar(250) = NULL,
  @Post nvarchar(250) = NULL, @Phone nvarchar(50) = NULL AS
DELETE FROM users_fio WHERE login = @cLoginName;
INSERT INTO users_fio VALUES (@cLoginName, @Fio, @Post, @Phone)
GO

-- pda.ControlPanel1: the daily figures of the budget (document 0531775), one row a date,
-- listed by LIST and read one by one by EDIT (the documents of other objects are not kept here).
CREATE TABLE d0531775 (link int PRIMARY KEY, date datetime NOT NULL, baccount int NOT NULL, bcorr int NOT NULL,
  G_F_IN1 money, G_M_IN1 money, G_INC1 money, G_S_INC1 money, G_EXP1 money, G_S_EXP1 money,
  G_S_LIM1 money, G_O_LIM1 money, G_F_OUT1 money, G_M_OUT1 money);
INSERT INTO d0531775 VALUES (11, '2026-01-12 00:00:00', 7, 0, 2000000000, 1500000000, 300000000, 100000000,
  200000000, 50000000, 400000000, 100000000, 2100000000, 1600000000);
INSERT INTO d0531775 VALUES (12, '2026-01-13 00:00:00', 7, 0, 2100000000, 1600000000, 250000000, 100000000,
  350000000, 75000000, 400000000, 90000000, 2000000000, 1550000000);
GO

-- LIST answers the records of a list: the personal accounts (DICTIONARY_PERSONAL_ACCOUNT), the
-- documents DOCUMENTS_0531775, the primary documents (DOCUMENT_MODE_PRIMARY_IMAGE, A_FormPrimaryList)
-- of the documents of class @cDocCode whose links are in SYS_LINK under @RID (a document row and the
-- files under it), or with @ModeCode getRelDocTree of the documents related to them (doc_relation),
-- else the documents of the class in list_documents (pda.AccStateList).
CREATE PROCEDURE LIST @cObjCode varchar(100), @cDocCode varchar(100) = NULL, @RID varchar(50) = NULL, @PRID varchar(50) = NULL, @ModeCode varchar(50) = NULL AS
IF @cObjCode = 'DICTIONARY_PERSONAL_ACCOUNT'
SELECT account AS ACCOUNT, caccount AS CACCOUNT, name AS NAME FROM personal_accounts ORDER BY caccount
IF @cObjCode = 'DOCUMENTS_0531775'
SELECT * FROM d0531775 WHERE @RID IS NULL OR link IN (SELECT link FROM SYS_LINK WHERE rid = @RID)
IF @cObjCode = 'DOCUMENT_MODE_PRIMARY_IMAGE' AND isnull(@ModeCode, '') <> 'getRelDocTree'
SELECT LINK, NAME, IMAGE, LINK_SELF, OBJ_CODE, FILENAME, PATH, BFLAGS, NOTE FROM primary_list_docs WHERE doc_code = @cDocCode AND coalesce(LINK_SELF, LINK) IN (SELECT link FROM SYS_LINK WHERE rid = @RID) ORDER BY LINK
IF @cObjCode = 'DOCUMENT_MODE_PRIMARY_IMAGE' AND @ModeCode = 'getRelDocTree'
SELECT LINK, NAME, IMAGE, LINK_SELF, OBJ_CODE, FILENAME, PATH, BFLAGS, NOTE FROM primary_list_docs WHERE coalesce(LINK_SELF, LINK) IN (SELECT r.link FROM doc_relation r JOIN SYS_LINK s ON s.link = r.doc_link WHERE s.rid = @RID) ORDER BY LINK
IF @cObjCode = 'BLOCK_NEWS'
SELECT LINK, strftime('%d.%m.%Y', DATE) AS NEWS_DATE, MSG FROM block_news ORDER BY DATE DESC, LINK
IF @cObjCode = 'BLOCK_ACCOUNTS'
SELECT a.account AS acc, CASE (SELECT [varchar] FROM sys_values WHERE rid = @PRID AND code = '@expr') WHEN '[БР_ТЕК]-[КР]' THEN a.br_tek - a.kr ELSE a.br_tek END AS sum
FROM portal_accounts a WHERE a.link_acc = (SELECT [int] FROM sys_values WHERE rid = @PRID AND code = '@Account') AND a.corr = (SELECT [int] FROM sys_values WHERE rid = @PRID AND code = '@Corr') ORDER BY a.account
IF @cObjCode = 'PRIMARY_DOC'
SELECT link, number, note, file_name FROM primary_docs ORDER BY link
IF @cObjCode NOT IN ('DICTIONARY_PERSONAL_ACCOUNT', 'DOCUMENTS_0531775', 'DOCUMENT_MODE_PRIMARY_IMAGE', 'BLOCK_NEWS', 'BLOCK_ACCOUNTS', 'PRIMARY_DOC')
SELECT link, name FROM list_documents WHERE obj_code = @cObjCode ORDER BY link
GO

-- EDIT answers the record of the object's table: the news item of BLOCK_NEWS (FormInfoPortalDetailNew,
-- FormEdit) or the document DOCUMENTS_0531775 (the forms of FormAzAccState, FormCreateDocument and
-- FormPrimaryEdit: their block at the end); for DOCUMENTS_ACCSTATE (FormAccState) the columns of
-- its grid, the rows of acc_state and the accounts of @Link and of those picked under @RID.
CREATE PROCEDURE EDIT @ObjCode varchar(254), @Link int, @RID varchar(50) = NULL, @cMode varchar(100) = NULL, @DocCode varchar(100) = NULL AS
IF @ObjCode = 'BLOCK_NEWS'
SELECT LINK, FULLMSG FROM block_news WHERE LINK = @Link
IF @ObjCode = 'DOCUMENTS_0531775'
SELECT * FROM d0531775 WHERE link = @Link
IF @ObjCode = 'DICTIONARY_DOC_BK_LIST'
SELECT b.link, b.bk, b.summa FROM dict_doc_bk b JOIN SYS_LINK s ON s.link = b.link WHERE s.rid = @RID ORDER BY b.link
IF @ObjCode = 'DICTIONARY_BK'
SELECT link, name, 0 AS summa FROM list_documents WHERE obj_code = 'DICTIONARY_BK' AND link = @Link
IF @ObjCode = 'DOCUMENTS_ACCSTATE'
SELECT field_data, field_data AS field_value, 'textbox' AS asptype, '0' AS editable, title FROM acc_state_fields WHERE field_data <> 'checked' ORDER BY orders
IF @ObjCode = 'DOCUMENTS_ACCSTATE'
SELECT s.doc, s.sum_in, s.sum_out FROM acc_state s WHERE s.account = @Link OR s.account IN (SELECT account FROM Sys_Control_Corr_Acc WHERE rid = @RID) ORDER BY s.ddate
IF @ObjCode = 'DOCUMENT_ACC_STATE'
SELECT account, caccount, corr, corr_name, date, draft FROM acc_state_bo_params
IF @ObjCode = 'DOCUMENT_ACC_STATE'
SELECT doc, sum_in, sum_out FROM acc_state WHERE 0 = 1
IF @ObjCode = 'DOCUMENT_SV_ROSPIS_CREATE'
SELECT link, year, name FROM sv_rospis WHERE link = @Link
IF @ObjCode = 'PRIMARY_DOC'
SELECT link, number, date, note, kind, file_path, file_name FROM primary_docs WHERE link = @Link
IF @ObjCode = 'PRIMARY_DOC_DRAFT'
SELECT link, number, date, note, kind, file_path, file_name FROM primary_docs WHERE link = @Link
IF @ObjCode = 'DOCUMENTS_ACCSTATE'
SELECT strftime('%d.%m.%Y', 'now') AS date, NULL AS date1, caccount, corr_sname AS corr_name, account, baccount, corr, corr_sname FROM dict_account WHERE account = @Link OR account IN (SELECT account FROM Sys_Control_Corr_Acc WHERE rid = @RID) ORDER BY caccount
GO

-- Widgeteauction: the auctions widget: the title, then the auctions counted by state.
CREATE TABLE gzw_auction_counts (state nvarchar(100) NOT NULL, cnt int NOT NULL);
INSERT INTO gzw_auction_counts VALUES ('Объявлено', 4);
INSERT INTO gzw_auction_counts VALUES ('Завершено', 9);
GO

CREATE PROCEDURE GZW_GET_AUCTION_COUNT_WIDGET AS
SELECT 'Электронные аукционы' AS TITLE;
SELECT state AS STATE, cnt AS CNT FROM gzw_auction_counts ORDER BY cnt
GO

-- UserSettings, FormUserInfo: the correspondent of the signed-in user and its accounts
-- (dbo.corr_user_data(), a function).
CREATE TABLE user_corr (login nvarchar(128) PRIMARY KEY COLLATE NOCASE, corr int NOT NULL);
INSERT INTO user_corr VALUES ('budget', 25);
INSERT INTO user_corr VALUES ('director', 101);
GO

-- (corr_user_data is further on, with the accounts' links.)

-- widget_chart3: the widgets of the portal (wi_show): the widget's title, then its points.
CREATE TABLE wi_widgets (code varchar(50) PRIMARY KEY, title nvarchar(250) NOT NULL);
INSERT INTO wi_widgets VALUES ('WI_EXEC', 'Исполнение по месяцам');
CREATE TABLE wi_widget_points (code varchar(50) NOT NULL, ord int NOT NULL, name nvarchar(100) NOT NULL, value money NOT NULL);
INSERT INTO wi_widget_points VALUES ('WI_EXEC', 1, 'Январь', 1250.5);
INSERT INTO wi_widget_points VALUES ('WI_EXEC', 2, 'Февраль', 980);
GO

CREATE PROCEDURE wi_show @Code varchar(50), @Link varchar(50) = NULL AS
SELECT title AS TITLE FROM wi_widgets WHERE code = @Code;
IF NOT EXISTS (SELECT 1 FROM wi_widget_columns WHERE code = @Code)
SELECT name AS NAME, value AS VALUE FROM wi_widget_points WHERE code = @Code ORDER BY ord
IF EXISTS (SELECT 1 FROM wi_widget_columns WHERE code = @Code)
SELECT field_data, title, type, tooltip FROM wi_widget_columns WHERE code = @Code ORDER BY ord
IF EXISTS (SELECT 1 FROM wi_widget_columns WHERE code = @Code)
SELECT name, dep, ost, rash FROM wi_widget_rows WHERE code = @Code ORDER BY ord
IF EXISTS (SELECT 1 FROM wi_widget_accounts WHERE code = @Code)
SELECT as_link, date, account, baccount, corr FROM wi_widget_accounts WHERE code = @Code
GO


-- FormSelectedReports (fSvodReports): the names of the objects, and the sums a summary
-- report of a document class adds up (get_sumnumstr: '' = the report is not supported).
ALTER TABLE s_objects ADD COLUMN name nvarchar(255);
INSERT INTO s_objects (link, code, name) VALUES (20, 'DOCUMENTS_0512884', 'Сводный отчёт о поступлениях');
CREATE TABLE svod_sumnumstr (object int NOT NULL, sumnumstr varchar(255) NOT NULL);
GO

CREATE PROCEDURE get_sumnumstr @cObject varchar(20) AS
SELECT ifnull((SELECT sumnumstr FROM svod_sumnumstr WHERE object = @cObject), '')
GO

-- UserSettingsMain: the tree of an object's settings (web_get_obj_nastr_tree): the child
-- nodes of @cNode ('' = the root), childrens 1 = a folder.
CREATE TABLE obj_nastr_tree (obj_code varchar(100) NOT NULL, code varchar(100) NOT NULL, parent varchar(100) NOT NULL,
  name nvarchar(250) NOT NULL, childrens int NOT NULL);
INSERT INTO obj_nastr_tree VALUES ('DOCUMENTS_0531775', 'NASTR_DATES', '', 'Даты', 1);
INSERT INTO obj_nastr_tree VALUES ('DOCUMENTS_0531775', 'NASTR_RASH_DATE', 'NASTR_DATES', 'Расчетная дата', 0);
INSERT INTO obj_nastr_tree VALUES ('DOCUMENTS_0531775', 'NASTR_LIST_RECORDS_COUNT', '', 'Записей в реестре', 0);
GO

CREATE PROCEDURE web_get_obj_nastr_tree @cObjCode varchar(100), @cNode varchar(100) = '' AS
SELECT code, obj_code, name, childrens FROM obj_nastr_tree WHERE obj_code = @cObjCode AND parent = ifnull(@cNode, '')
ORDER BY childrens DESC, name
GO
-- FormReceive, FormShowParsedDocument: the control and acceptance of a Minfin package
-- that doc_eod_load.aspx parsed into #PP/#PPST. SIMPLEEOD @isShowList 1 lists the package's
-- payment orders (link first) with the title and column captions in @Text ('&'-separated); with
-- the chosen links (#links, named in @TableLinks or @TableEodLinks) it answers the protocol of
-- the accepted ones. A package of financing orders (#RF, from FormUploadDocument through
-- ParsePackage) is listed and accepted the same way. The empty "#links", "#PP" and "#RF" stand for
-- the #tables the caller did not make. (FormData.Load(code, "-1", "0") calls EDIT, above.)
CREATE TABLE "#links" (link int);
CREATE TABLE "#PP" (link int, NUM_PP varchar(100), DATE_PP varchar(100), SUM_PP decimal(17, 2), NAME_RCP varchar(260));
CREATE TABLE "#RF" (link int, NOM_RSTR varchar(100), DATE_RSTR varchar(100), SUM_TTL decimal(17, 2), NAME_RBS varchar(512));
INSERT INTO obj_prop_values VALUES ('PROTOCOLS_EOD_1H_RF_IN', 'NASTR_CHAR_TRANSLATE', -1, '0-8,11-12,14-31' || char(13) || char(10) || '96=39');
GO

CREATE PROCEDURE SIMPLEEOD @ObjCode varchar(100), @isShowList int = 0, @Text varchar(8000) = NULL OUTPUT,
  @TableLinks varchar(50) = NULL, @TableEodLinks varchar(50) = NULL AS
SET @Text = 'Документы пакета&Номер&Дата&Сумма&Корреспондент'
SELECT link, NUM_PP, DATE_PP, SUM_PP, NAME_RCP FROM #PP WHERE @isShowList = 1
UNION ALL SELECT link, NOM_RSTR, DATE_RSTR, SUM_TTL, NAME_RBS FROM #RF WHERE @isShowList = 1 ORDER BY 1
SELECT p.link, p.NUM_PP, p.SUM_PP, 'Принят' AS RESULT FROM #PP p JOIN #links l ON l.link = p.link WHERE @isShowList = 0
UNION ALL SELECT r.link, r.NOM_RSTR, r.SUM_TTL, 'Принят' FROM #RF r JOIN #links l ON l.link = r.link WHERE @isShowList = 0 ORDER BY 1
GO

-- FormContractGrid, FormDemandFailureGrid, FormQualityDemandGrid: nested grids of a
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
INSERT INTO obj_prop_records (obj_code, prop_code, uid, record) VALUES ('DICTIONARY_ANALITIC', 'NASTR_ANALITIC_READONLY', -1, 7);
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
CREATE TABLE s_note (link int PRIMARY KEY, object int NOT NULL, value nvarchar(255), code varchar(50) NULL);
INSERT INTO s_note VALUES (1, 31, 'Числовой', NULL);
INSERT INTO s_note VALUES (2, 31, 'Текстовый', NULL);
GO

-- The records of a property of an object for a user (0 = the signed-in user's own, -1 = common),
-- kept in obj_prop_records (the table of the reference settings block).
CREATE FUNCTION Get_Val_Rec_User @obj varchar(100), @prop varchar(100), @users int = 0 AS
SELECT record FROM obj_prop_records WHERE obj_code = @obj AND prop_code = @prop
  AND uid IN (CASE WHEN ifnull(@users, 0) = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE @users END, -1)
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

-- Navigator.aspx, A_Navigator.aspx: the navigator's tree (procedure Navigator: the nodes
-- under @nRel_id, NULL - the top level; one level a call), the main menu's toolbars, the user's
-- correspondent and accounts (web_get_user_corr_data for a login, dbo.CORR_USER_DATA() for the
-- signed-in user: the stand-in knows no signed-in user, so it answers all the rows), the unread
-- messages (web_get_messages_info: type 1 when one of them is the administrator's), the groups of
-- users (users_groups, user_name(uid)), the title of the project and the type and period of the
-- limits of budget obligations (dbo.LBOType(), dbo.LBOPeriod()).
CREATE TABLE navigator_tree (rel_id int PRIMARY KEY, rel_up int NULL, ord int NOT NULL, name nvarchar(254) NOT NULL,
  is_fold int NOT NULL, image_n varchar(50), expand int NOT NULL, link varchar(50), node_type varchar(20), link_var varchar(20), obj_code varchar(100));
INSERT INTO navigator_tree VALUES (1, NULL, 1, 'Документы', 1, 'FOLDER', 1, '100', 'F', '', '');
INSERT INTO navigator_tree VALUES (2, NULL, 2, 'Справочники', 1, 'FOLDER', 0, '200', 'F', '', '');
INSERT INTO navigator_tree VALUES (3, 1, 1, 'Платежные поручения', 0, 'DOC', 0, '101', 'D', '5', 'DOCUMENTS_PP');
INSERT INTO navigator_tree VALUES (4, 1, 2, 'Заявка ''на расход''', 0, 'DOC', 0, '102', 'D', '', 'DOCUMENTS_ZR');
GO

CREATE PROCEDURE Navigator @nRel_id int = NULL, @nCut int = NULL, @nLevelRet int = NULL, @nCID int = NULL AS
SELECT rel_id AS REL_ID, name AS NAME, is_fold AS IS_FOLD, image_n AS IMAGE_N, expand AS EXPAND, link AS LINK,
  node_type AS NODE_TYPE, link_var AS LINK_VAR, obj_code AS OBJ_CODE
FROM navigator_tree WHERE ifnull(rel_up, 0) = ifnull(@nRel_id, 0) ORDER BY ord
GO

INSERT INTO web_toolbar_buttons VALUES ('MAIN_MENU', 1, 'MM_DOCS', '', 'Документы', 'docs', 'ShowDocs()', 'Button', 0, '');
INSERT INTO web_toolbar_buttons VALUES ('MAIN_MENU', 2, 'MM_EXIT', '', 'Выход', 'exit', 'LogOut()', 'Button', 0, '');
INSERT INTO web_toolbar_buttons VALUES ('MAIN_MENU_WEB', 1, 'MMW_EXIT', '', 'Выход из комплекса', 'exit', 'LogOut()', 'Button', 0, '');
GO

-- dbo.CORR_USER_DATA() answers also the account (ACCOUNT) and the default account's mark (DEFAULT)
-- of the user's accounts (corr_user_data, before).
CREATE TABLE corr_user_account_links (caccount varchar(20) PRIMARY KEY, account varchar(20), is_default int NOT NULL);
INSERT INTO corr_user_account_links VALUES ('40204810000000000001', '3001001', 0);
INSERT INTO corr_user_account_links VALUES ('40204810000000000002', '3001002', 1);
GO

CREATE PROCEDURE corr_user_data AS
SELECT c.corr AS CORR, a.caccount, a.corr_n, a.ccorr, a.login, l.account AS ACCOUNT, ifnull(l.is_default, 0) AS [DEFAULT]
FROM user_corr c LEFT JOIN corr_user_accounts a ON a.login = c.login LEFT JOIN corr_user_account_links l ON l.caccount = a.caccount
WHERE c.login = SUSER_SNAME()
GO

CREATE PROCEDURE web_get_user_corr_data @cUserName varchar(128), @bAllAccounts bit = 1 AS
SELECT l.account AS ACCOUNT, a.caccount AS CACCOUNT, a.ccorr AS CCORR, a.corr_n AS CORR_N, ifnull(l.is_default, 0) AS [DEFAULT]
FROM corr_user_accounts a LEFT JOIN corr_user_account_links l ON l.caccount = a.caccount
WHERE a.login = @cUserName AND (@bAllAccounts = 1 OR ifnull(l.is_default, 0) = 1)
GO

CREATE TABLE web_messages (id int PRIMARY KEY, msg_type int NOT NULL, theme nvarchar(254), is_read int NOT NULL);
INSERT INTO web_messages VALUES (1, 0, 'Обновление комплекса', 0);
INSERT INTO web_messages VALUES (2, 1, 'Закрытие дня', 0);
INSERT INTO web_messages VALUES (3, 0, 'Прочитанное', 1);
GO

CREATE PROCEDURE web_get_messages_info AS
SELECT ifnull(max(msg_type), 0) AS msg_type, count(*) AS msg_count FROM web_messages WHERE is_read = 0
GO

CREATE TABLE users_groups (users int NOT NULL, groups int NOT NULL);
INSERT INTO users_groups VALUES (6, 20);
INSERT INTO users_groups VALUES (5, 20);
GO

CREATE FUNCTION user_name (@nUid int) AS
SELECT name FROM sysusers WHERE uid = @nUid
GO

INSERT INTO obj_prop_values VALUES ('PROJECT', 'TITLE_WEB', -1, 'Бюджет-WEB');
INSERT INTO obj_prop_values VALUES ('NASTR_PM_AGENT_INTERVAL', 'INT_VALUE', -1, '60');
INSERT INTO obj_prop_values VALUES ('NASTR_LBO_TYPE', 'CASE_VALUE', -1, '1');
INSERT INTO obj_prop_values VALUES ('NASTR_LBO_PERIOD', 'CASE_VALUE', -1, '2026');
GO

CREATE FUNCTION LBOType () AS
SELECT value FROM obj_prop_values WHERE obj = 'NASTR_LBO_TYPE' AND prop = 'CASE_VALUE'
GO

CREATE FUNCTION LBOPeriod () AS
SELECT value FROM obj_prop_values WHERE obj = 'NASTR_LBO_PERIOD' AND prop = 'CASE_VALUE'
GO

-- OPER_EDIT: the automaton of operations (AUTOMAT_OPER) of a document: the automata
-- that exist (OBJ_CLASS_ID_M('AUTOMAT_CLASS')), names of objects (OBJ_NAME, s_objects.name), the
-- dictionary of operations (AUTOMAT_DICTIONARY, listed by LIST: CLOSE_CODE link, MSG_SEL_ONE shows
-- name), the automaton's variables of the document (object_var of AUTO_FIELD_OPER bound by
-- t_obj_var), the users' rights (g_admin_users_groups 1: ADM_SYS) and p_get_automat_objects: the
-- operations (object_var of AUTOMAT_OPER bound to the document by t_obj_var, the operation's code
-- in object_var_records: LINK, ORDERS, OPER), the functions and conditions under them (LINK,
-- LINK_SELF, CODE, LINK_STATE: the variable a condition tests) and the properties of both
-- (object_var_values) and their chosen records. m_del_step deletes the rows of a table whose links
-- are in a #table, with their bindings and values (object_var's links are never handed out
-- again, as an identity's); object_id answers whether a #table exists.
INSERT INTO s_objects (link, code, name) VALUES (9181, 'AUTOMAT_OPER', 'Автомат операций');
INSERT INTO s_objects (link, code, name) VALUES (9182, 'DOCUMENTS_0531775', 'Ежедневные показатели бюджета');
INSERT INTO s_objects (link, code, name) VALUES (9183, 'AUTO_FIELD_OPER', 'Переменные автомата операций');
INSERT INTO s_objects (link, code, name) VALUES (9184, 'AUTO_FIELD_SOURCE_TYPE', 'Тип источника');
INSERT INTO s_objects (link, code, name) VALUES (9185, 'AUTO_FIELD_SOURCE', 'Источник');
INSERT INTO s_objects (link, code, name) VALUES (9186, 'DOCUMENTS_0503151', 'Кассовые выплаты');
CREATE TABLE obj_class_members (class varchar(128) NOT NULL, code varchar(128) NOT NULL);
INSERT INTO obj_class_members VALUES ('AUTOMAT_CLASS', 'AUTOMAT_OPER');
INSERT OR IGNORE INTO obj_prop_values VALUES ('AUTOMAT_OPER', 'AUTOMAT_DICTIONARY', -1, 'DICTIONARY_OPERATIONS');
INSERT OR IGNORE INTO obj_prop_values VALUES ('DICTIONARY_OPERATIONS', 'MSG_SEL_ONE', -1, 'MSG(name)');
INSERT OR IGNORE INTO obj_prop_values VALUES ('DICTIONARY_OPERATIONS', 'CLOSE_CODE', -1, 'link');
INSERT INTO list_documents VALUES ('DICTIONARY_OPERATIONS', 7, 'Зачисление доходов');
INSERT INTO list_documents VALUES ('DICTIONARY_OPERATIONS', 8, 'Кассовый расход');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (9111, 9183, 'Сумма', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (9112, 9183, 'Дата', 2, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (9121, 9181, NULL, 2, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (9122, 9181, NULL, 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (9123, 9181, NULL, 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (9124, 9181, NULL, 2, 0, NULL, NULL);
INSERT INTO object_var_records VALUES (9121, 8);
INSERT INTO object_var_records VALUES (9122, 7);
INSERT INTO object_var_records VALUES (9123, 7);
INSERT INTO object_var_records VALUES (9124, 8);
INSERT INTO object_var_values VALUES (9121, 9184, 'FIELD', 0);
INSERT INTO object_var_values VALUES (9121, 9185, 'SUMMA', 0);
CREATE TABLE t_obj_var (object int NOT NULL, object_var int NOT NULL);
INSERT INTO t_obj_var VALUES (9182, 9111);
INSERT INTO t_obj_var VALUES (9182, 9112);
INSERT INTO t_obj_var VALUES (9182, 9121);
INSERT INTO t_obj_var VALUES (9182, 9122);
INSERT INTO t_obj_var VALUES (9186, 9123);
INSERT INTO t_obj_var VALUES (9186, 9124);
GO

CREATE FUNCTION OBJ_CLASS_ID_M (@cClass varchar(128)) AS
SELECT m.code AS CODE, s.link AS LINK FROM obj_class_members m LEFT JOIN s_objects s ON s.code = m.code WHERE m.class = @cClass
GO

CREATE FUNCTION OBJ_NAME (@nLink int) AS
SELECT name FROM (SELECT link AS obj_link, name FROM s_objects) WHERE obj_link = @nLink
GO

CREATE FUNCTION object_id (@cName varchar(128)) AS
SELECT name FROM sqlite_temp_master WHERE name = replace(@cName, 'tempdb..', '') UNION ALL SELECT name FROM sqlite_master WHERE type = 'table' AND name = @cName
GO

-- @nFlagCode 1: the users and whether each is a system administrator; 6: the users and their
-- groups; @cParam: that user alone.
CREATE PROCEDURE g_admin_users_groups @nFlagCode int, @cParam varchar(128) = NULL AS
IF @nFlagCode = 1
SELECT u.name AS NAME, ifnull(i.adm, 0) AS ADM_SYS FROM sysusers u LEFT JOIN web_user_info i ON i.uid = u.uid WHERE @cParam IS NULL OR u.name = @cParam
IF @nFlagCode = 6
SELECT u.name AS NAME, u.gid AS GID FROM sysusers u WHERE @cParam IS NULL OR u.name = @cParam
GO

CREATE PROCEDURE p_get_automat_objects @cAutomat varchar(128), @cDoc varchar(128) AS
SELECT ov.link AS LINK, ov.orders AS ORDERS, r.record AS OPER FROM object_var ov
  JOIN object_var_records r ON r.link_up = ov.link JOIN t_obj_var d ON d.object_var = ov.link
WHERE ov.object = (SELECT link FROM s_objects WHERE code = @cAutomat) AND d.object = (SELECT link FROM s_objects WHERE code = @cDoc);
SELECT ov.link AS LINK, ov.link_self AS LINK_SELF, s.code AS CODE, ov.link_state AS LINK_STATE FROM object_var ov
  JOIN s_objects s ON s.link = ov.object WHERE ov.link_self IS NOT NULL AND s.code IN ('AUTO_EXPR', 'AUTO_OPERATOR_AND', 'AUTO_OPERATOR_OR', 'AUTO_OPERATOR_NOT');
SELECT v.link_up, s.code AS prop_code, v.value AS prop_value FROM object_var_values v JOIN s_objects s ON s.link = v.property
WHERE v.link_up IN (SELECT object_var FROM t_obj_var WHERE object = (SELECT link FROM s_objects WHERE code = @cDoc))
  OR v.link_up IN (SELECT link FROM object_var WHERE link_self IS NOT NULL AND object = (SELECT link FROM s_objects WHERE code = 'AUTO_EXPR'));
SELECT r.link_up AS LINK_UP, r.record AS RECORD FROM object_var_records r
WHERE r.link_up IN (SELECT object_var FROM t_obj_var WHERE object = (SELECT link FROM s_objects WHERE code = @cDoc))
  OR r.link_up IN (SELECT link FROM object_var WHERE link_self IS NOT NULL AND object = (SELECT link FROM s_objects WHERE code = 'AUTO_EXPR'))
GO

CREATE PROCEDURE m_del_step @cTable varchar(128), @cField varchar(128), @cTempTable varchar(128) AS
DELETE FROM t_obj_var WHERE @cTable = 'object_var' AND object_var IN (SELECT Link FROM @cTempTable);
DELETE FROM object_var_values WHERE @cTable = 'object_var' AND link_up IN (SELECT Link FROM @cTempTable);
DELETE FROM object_var WHERE @cTable = 'object_var' AND link IN (SELECT Link FROM @cTempTable)
GO

-- A_FormAjaxes: TestDictionaryInput checks a value typed into a document's field
-- against the dictionary the field calls: the field of document DOC_AJAX_TEST (FIELD_KEY set for
-- CORR, none for NOTE), the dictionary DICT_AJAX_CORR (OPEN_CODE link, CLOSE_CODE name) whose
-- records LIST answers from list_documents.
INSERT INTO web_doc_fields VALUES ('DOC_AJAX_TEST', 'TextBox', 'CORR', 'CORR', 'LINK', 'CORR', 'Корреспондент', 'textbox', '3');
INSERT INTO web_doc_fields VALUES ('DOC_AJAX_TEST', 'TextBox', 'NOTE', 'NOTE', NULL, 'NOTE', 'Примечание', 'textbox', '3');
INSERT INTO web_doc_settings VALUES ('DOC_AJAX_TEST', 'TITLE', 'Документ');
INSERT INTO web_doc_settings VALUES ('DICT_AJAX_CORR', 'TITLE', 'Корреспонденты');
INSERT INTO web_doc_settings VALUES ('DICT_AJAX_CORR', 'OPEN_CODE', 'link');
INSERT INTO web_doc_settings VALUES ('DICT_AJAX_CORR', 'CLOSE_CODE', 'name');
INSERT INTO list_documents VALUES ('DICT_AJAX_CORR', 501, 'УФК по Томской области');
INSERT INTO list_documents VALUES ('DICT_AJAX_CORR', 502, 'Администрация района');
INSERT INTO list_documents VALUES ('DICT_AJAX_CORR', 5021, 'Финансовое управление');
GO

-- A_FormAjaxes.TestDictionaryInput over a dictionary whose OPEN_CODE is text (DICT_AJAX_NAMES,
-- OPEN_CODE name): the one record whose name is the whole value typed, though the other name holds it.
INSERT INTO web_doc_settings VALUES ('DICT_AJAX_NAMES', 'TITLE', 'Учреждения');
INSERT INTO web_doc_settings VALUES ('DICT_AJAX_NAMES', 'OPEN_CODE', 'name');
INSERT INTO web_doc_settings VALUES ('DICT_AJAX_NAMES', 'CLOSE_CODE', 'link');
INSERT INTO list_documents VALUES ('DICT_AJAX_NAMES', 29201, 'Лицей');
INSERT INTO list_documents VALUES ('DICT_AJAX_NAMES', 29202, 'Лицей-интернат');
GO

-- A_FormDictionary: the dictionary's columns (titles of DICT_AJAX_CORR), the budget
-- classification lines that EDIT answers for the links chosen in an MBT dictionary
-- (DICTIONARY_DOC_BK_LIST, links in SYS_LINK under the call's RID) and the values of a document's
-- common execution mode (DOC_ALL_MODE_EXEC: @cMode the mode, @nLink the record, NULL - the first).
INSERT INTO web_doc_fields VALUES ('DICT_AJAX_CORR', 'TextBox', 'LINK', 'LINK', NULL, 'LINK', 'Код', 'textbox', '1');
INSERT INTO web_doc_fields VALUES ('DICT_AJAX_CORR', 'TextBox', 'NAME', 'NAME', NULL, 'NAME', 'Наименование', 'textbox', '1');
CREATE TABLE dict_doc_bk (link int PRIMARY KEY, bk varchar(20) NOT NULL, summa money NOT NULL);
INSERT INTO dict_doc_bk VALUES (71, '90101021100', 1500.50);
INSERT INTO dict_doc_bk VALUES (72, '90101022200', 300);
INSERT INTO dict_doc_bk VALUES (73, '90101023300', 42);
CREATE TABLE doc_all_mode_values (obj_code varchar(100) NOT NULL, mode varchar(100) NOT NULL, link int NOT NULL, code varchar(50), name nvarchar(255));
INSERT INTO doc_all_mode_values VALUES ('DOC_AJAX_TEST', 'DOC_ALL_MODE_EXEC', 7, 'EXEC', 'Исполнение');
INSERT INTO doc_all_mode_values VALUES ('DOC_AJAX_TEST', 'DOC_ALL_MODE_EXEC', 8, 'PLAN', 'План');
GO

CREATE PROCEDURE DOC_ALL_MODE_EXEC @nLink int = NULL, @cObjCode varchar(100), @cMode varchar(100), @RID varchar(50) = NULL AS
SELECT code, name FROM doc_all_mode_values WHERE obj_code = @cObjCode AND mode = @cMode AND (link = @nLink OR @nLink IS NULL) ORDER BY link
GO

-- pda.ReportsList: the reports of a group of the navigator: gate nodes under the
-- group (t_gate) that point at a user's variant of a query report (object_var of
-- SQUERY_USER_VARIANT, gate.object_var). The menu of map reports (getmapmenuforEdit) is not a
-- procedure of this database: sysobjects has no such row, OBJECTPROPERTY reads its type. The
-- reckoning date of the query goes to the user's setting (user_id of the login).
ALTER TABLE gate ADD COLUMN object_var int NULL;
INSERT INTO gate (link, name, object, object_var) VALUES (110, 'Отчеты PDA', NULL, NULL);
INSERT INTO gate (link, name, object, object_var) VALUES (111, 'Доходы за день', NULL, 1111);
INSERT INTO gate (link, name, object, object_var) VALUES (112, 'Диаграмма остатков', NULL, 1112);
INSERT INTO t_gate VALUES (110, 111);
INSERT INTO t_gate VALUES (110, 112);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1111, 8, 'Доходы бюджета за день', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1112, 8, 'Диаграмма остатков на счетах бюджета по дням и месяцам года', 2, 0, NULL, NULL);
CREATE TABLE sysobjects (id int PRIMARY KEY, name nvarchar(128) NOT NULL, xtype char(2) NOT NULL);
GO

CREATE FUNCTION OBJECTPROPERTY (@nId int, @cProperty varchar(128)) AS
SELECT CASE WHEN @cProperty = 'IsProcedure' AND xtype = 'P' THEN 1 ELSE 0 END FROM sysobjects WHERE id = @nId
GO

CREATE FUNCTION user_id (@cName nvarchar(128)) AS
SELECT uid FROM sysusers WHERE name = @cName
GO

-- FormAnalitics: the analytic signs of the documents chosen (links in a #table):
-- the sign's link (NOTE), its name (CNOTE), checked 0 on none of them, 1 on all, 2 on some; the class of a document object (dbo.obj_class_code)
-- chooses DOC_ANALITIC_SELECT or, for the budget classes, DOC_ANALITIC_SELECT_CREDIT.
CREATE TABLE obj_classes (code varchar(128) PRIMARY KEY, class varchar(128) NOT NULL);
INSERT INTO obj_classes VALUES ('DOCUMENTS_0531775', 'DOCUMENT_CLASS');
INSERT INTO obj_classes VALUES ('DOCUMENTS_CREDIT_DOG', 'DOCUMENT_CREDIT_CLASS');
CREATE TABLE analitic_signs (link int PRIMARY KEY, name nvarchar(255) NOT NULL);
INSERT INTO analitic_signs VALUES (1, 'Срочный');
INSERT INTO analitic_signs VALUES (2, 'На контроле');
CREATE TABLE doc_analitic (doc_link int NOT NULL, sign int NOT NULL);
INSERT INTO doc_analitic VALUES (901, 1);
INSERT INTO doc_analitic VALUES (902, 1);
INSERT INTO doc_analitic VALUES (901, 2);
GO

CREATE FUNCTION obj_class_code (@cCode varchar(128)) AS
SELECT class FROM obj_classes WHERE code = @cCode
GO

CREATE PROCEDURE DOC_ANALITIC_SELECT @cTable varchar(128), @cDocCode varchar(128) AS
SELECT s.link AS NOTE, CASE (SELECT count(*) FROM doc_analitic a WHERE a.sign = s.link AND a.doc_link IN (SELECT LINK FROM @cTable))
  WHEN 0 THEN 0 WHEN (SELECT count(*) FROM @cTable) THEN 1 ELSE 2 END AS checked, s.name AS CNOTE
FROM analitic_signs s ORDER BY s.link
GO

-- The signs of credit, budget, GZ and RRO documents: rows of Object_Credit under DICTIONARY_ANALITIC
-- (link_up the document, req the sign).
CREATE PROCEDURE DOC_ANALITIC_SELECT_CREDIT @cTable varchar(128), @cDocCode varchar(128) AS
SELECT s.link AS NOTE, CASE (SELECT count(*) FROM Object_Credit o WHERE o.object_dict = obj_id('DICTIONARY_ANALITIC')
    AND o.req = s.link AND o.link_up IN (SELECT LINK FROM @cTable))
  WHEN 0 THEN 0 WHEN (SELECT count(*) FROM @cTable) THEN 1 ELSE 2 END AS checked, s.name AS CNOTE
FROM analitic_signs s ORDER BY s.link
GO

-- FormAnalitics.SaveSigns: the signs checked (1) are set on every document chosen, those
-- unchecked (0) taken off them, those left in the middle (2) stay as they are.
CREATE PROCEDURE DOC_ANALITIC_SAVE @cTable varchar(128), @cDocCode varchar(128), @cChecks varchar(128) AS
DELETE FROM doc_analitic WHERE doc_link IN (SELECT LINK FROM @cTable) AND sign IN (SELECT NOTE FROM @cChecks WHERE checked <> 2);
INSERT INTO doc_analitic SELECT l.LINK, c.NOTE FROM @cTable l, @cChecks c WHERE c.checked = 1
GO

-- FormAccState: the title of DOCUMENTS_ACCSTATE, whose data EDIT answers (its columns, the rows
-- of acc_state, the accounts of dict_account), and Sys_Control_Corr_Acc_Delete, which drops the accounts
-- picked under a RID once EDIT has read them.
INSERT INTO web_doc_settings VALUES ('DOCUMENTS_ACCSTATE', 'TITLE', 'Состояние лицевых счетов');
GO

CREATE PROCEDURE Sys_Control_Corr_Acc_Delete @RID varchar(50) AS
DELETE FROM Sys_Control_Corr_Acc WHERE rid = @RID
GO

-- A_FormBK.aspx (GetModel): the fields of the three parts of the budget classification form
-- (web_get_bk_schema: one table a part, rows as DocumentEditSchemaAdapter reads them).
CREATE TABLE web_bk_schema (part int NOT NULL, OBJ_CODE varchar(100) NOT NULL, CLASS_NAME varchar(50), FIELD_ALIAS varchar(100),
  FIELD_KEY varchar(100), FIELD_DATA varchar(100), TITLE nvarchar(200), ASPTYPE varchar(50), VISIBLE varchar(1),
  ATTRIBUTES nvarchar(4000), ORDERS int, COPY_METHOD varchar(200));
INSERT INTO web_bk_schema VALUES (1, 'KBK', 'FIELD_CLASS', '2', 'LINK_KBK', 'KBK', 'КБК', 'gc_textbox', '1', NULL, 1, NULL);
INSERT INTO web_bk_schema VALUES (2, 'KOSGU', 'FIELD_CLASS', '2', 'LINK_KOSGU', NULL, 'КОСГУ', 'gc_textbox', '1', NULL, 2, NULL);
INSERT INTO web_bk_schema VALUES (3, 'DT_CT', 'FIELD_CLASS', '2', NULL, 'DT_CT', 'Дебет/кредит', 'gc_textbox', '1', NULL, 3, NULL);
GO

CREATE PROCEDURE web_get_bk_schema AS
SELECT OBJ_CODE, CLASS_NAME, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, TITLE, ASPTYPE, VISIBLE, ATTRIBUTES, ORDERS, COPY_METHOD FROM web_bk_schema WHERE part = 1;
SELECT OBJ_CODE, CLASS_NAME, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, TITLE, ASPTYPE, VISIBLE, ATTRIBUTES, ORDERS, COPY_METHOD FROM web_bk_schema WHERE part = 2;
SELECT OBJ_CODE, CLASS_NAME, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, TITLE, ASPTYPE, VISIBLE, ATTRIBUTES, ORDERS, COPY_METHOD FROM web_bk_schema WHERE part = 3
GO

-- FormSign.aspx: the table of the images document, by which the page signs its files
-- and sends their signatures through the file transfer service.
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IMG', 'SQL_TABLE_NAME', -1, 'IMAGES');
GO

-- ReportsList, NewDiagram, UserManagerViewForm and A_FormReport (reppages): the reports of the
-- navigator's node 'АРМ руководителя PDA' that point at a user's variant of a query report (a gate
-- node with an object, so no group of pda.ControlPanel); the menu of map reports (getmapmenuforEdit:
-- the report's JS call and name; mapmenu.path the report's file) and the color of the user's map
-- (select_dict_color). NewDiagram reads the figures of D0512884_SELECT above.
INSERT INTO gate (link, name, object, object_var) VALUES (120, 'Остатки на счетах бюджета', 'SQUERY_USER_VARIANT', 1120);
INSERT INTO t_gate VALUES (100, 120);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1120, 8, 'Остатки на счетах бюджета', 3, 0, NULL, NULL);
CREATE TABLE mapmenu (jsfunc varchar(254) NOT NULL, note nvarchar(254) NOT NULL, path varchar(254) NOT NULL);
INSERT INTO mapmenu VALUES ('OpenReportFromOtherServer(''INPAY_MAP'',[corr])', 'Поступления по районам', 'inpay_map.xls');
INSERT INTO obj_prop_values VALUES ('NASTR_ADE_POSTPROCESS', 'CHAR_VALUE', -1, 'exec ade_save_prort(''\\ade\reports\'')');
GO

CREATE PROCEDURE getmapmenuforEdit AS
SELECT jsfunc AS jsFunc, note FROM mapmenu
GO

CREATE PROCEDURE select_dict_color AS
SELECT 3 AS color
GO

-- UserManagerViewForm: a supplier's registration card (GZW_USER_GET: gzw_users with the details of
-- gzw_user_reg; DOC of a person is "series/number/date/issued by") and GZW_USER_REGISTER: the login
-- given (@cLoginName) with its password, or a new password (@cPassword) with the mode of its change
-- (@nMode, kept with its date); a change answers res 'ok' and the login, or that there is no such user.
-- An old password given (@cPasswordOld: the page's hash of the stored one, ProcurementUtil.GetMD5Hash,
-- 30 hex digits) that is not the user's leaves everything unchanged and is refused.
INSERT INTO gzw_users VALUES (310, 'stroysnab', 'e10adc3949ba59abbe56e057f20f883e', 'Юридическое лицо', 'ООО "Стройснаб"', '7702000002', '2');
INSERT INTO gzw_users VALUES (311, NULL, NULL, 'Физическое лицо', 'Сидоров Сидор Сидорович', '770300000003', '1');
CREATE TABLE gzw_user_reg (link int PRIMARY KEY, doc nvarchar(255), oksm_code varchar(10), oksm_name nvarchar(100),
  adr nvarchar(255), mail_adr nvarchar(255), pwd_mode int, pwd_value varchar(64), change_pwd_mode int, change_pwd_date datetime,
  regtime datetime, sign ntext, key_ip varchar(50), owners_info nvarchar(255), phone varchar(50), fax varchar(50), email varchar(100),
  pravform nvarchar(100), sname nvarchar(255), gos_state nvarchar(100), cppu varchar(9), boss_fio nvarchar(255), boss_posn nvarchar(255),
  boss_phone varchar(50), cont_fio nvarchar(255), cont_posn nvarchar(255), cont_phone varchar(50), bank nvarchar(255), account varchar(20));
INSERT INTO gzw_user_reg VALUES (310, 'Устав', '643', 'Россия', 'г. Москва, ул. Строителей, 5', 'г. Москва, а/я 12', 1, 'stroy2026',
  NULL, NULL, '2026-03-10 09:30:00', '', '127.0.0.1', 'Иванов И.И. - 100%', '495-111-22-33', '495-111-22-34', 'info@stroysnab.ru',
  'ООО', 'Стройснаб', 'Не является', '770201001', 'Иванов Иван Иванович', 'Директор', '495-111-22-35', 'Петров П.П.', 'Менеджер',
  '495-111-22-36', 'ПАО Банк', '40702810000000000001');
GO

CREATE PROCEDURE GZW_USER_GET @nLink int AS
SELECT u.name AS NAME, r.doc AS DOC, r.oksm_code AS OKSM_CODE, r.oksm_name AS OKSM_NAME, r.adr AS ADR, u.login AS LOGIN,
  r.pwd_mode AS PWD_MODE, r.pwd_value AS PWD_VALUE, r.change_pwd_mode AS CHANGE_PWD_MODE, r.change_pwd_date AS CHANGE_PWD_DATE,
  u.password AS PWD, r.regtime AS REGTIME, r.mail_adr AS MAIL_ADR, r.sign AS SIGN, r.key_ip AS KEY_IP, r.owners_info AS OWNERS_INFO,
  u.inn AS INN, r.phone AS PHONE, r.fax AS FAX, r.email AS EMAIL, r.pravform AS PRAVFORM, r.sname AS SNAME, r.gos_state AS GOS_STATE,
  r.cppu AS CPPU, r.boss_fio AS BOSS_FIO, r.boss_posn AS BOSS_POSN, r.boss_phone AS BOSS_PHONE, r.cont_fio AS CONT_FIO,
  r.cont_posn AS CONT_POSN, r.cont_phone AS CONT_PHONE, r.bank AS BANK, r.account AS ACCOUNT
FROM gzw_users u LEFT JOIN gzw_user_reg r ON r.link = u.link WHERE u.link = @nLink
GO

CREATE PROCEDURE GZW_USER_REGISTER @nLink int, @cLoginName nvarchar(128) = NULL, @cPassword varchar(64) = NULL,
  @nMode int = NULL, @cPasswordOld varchar(64) = NULL, @cPasswordHash varchar(64) = NULL, @sign ntext = NULL,
  @cSignString ntext = NULL, @cSignInfo ntext = NULL AS
DECLARE @nOldOk int = (SELECT count(*) FROM gzw_users WHERE link = @nLink AND (@cPasswordOld IS NULL OR substr(md5(ifnull(password, '')), 1, 30) = @cPasswordOld))
UPDATE gzw_users SET login = ifnull(@cLoginName, login), password = @cPassword, status = CASE WHEN @cLoginName IS NULL THEN status ELSE '2' END WHERE link = @nLink AND @nOldOk = 1;
UPDATE gzw_user_reg SET change_pwd_mode = @nMode, change_pwd_date = getdate() WHERE link = @nLink AND @nMode IS NOT NULL AND @nOldOk = 1;
SELECT CASE WHEN count(*) = 0 THEN 'Пользователь не найден' WHEN @nOldOk = 0 THEN 'Неверно указан старый пароль' ELSE 'ok' END AS res, max(login) AS login FROM gzw_users WHERE link = @nLink AND @nMode IS NOT NULL
GO

-- A_FormReport: the incomes report (1020) is a query report of the new type (its object's class
-- SQUERY_CLASS), grouped (SQUERY_GROUP 1021) by the fields of its tree (object_var_tree: the field's
-- record and its code, property SQUERY_FIELD_CODE read through dbo.PROP_ID); report 1030 of the same
-- object for the users' variants (NASTR_REPORT_EDIT_VARIANT). IsvSqueryCreateVariant makes a user's
-- variant of a report (@nRes its link), DEL_STEP deletes the rows of a table whose links are in a
-- #table. UserManagerViewForm.IsECP: the signature check is off (NASTR_USE_EDS).
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9610, 'SQUERY_INCOMES');
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9611, 'SQUERY_GROUP');
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9612, 'SQUERY_FIELD_CODE');
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9613, 'SQUERY_FIELD');
INSERT INTO obj_classes VALUES ('SQUERY_INCOMES', 'SQUERY_CLASS');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1020, 9610, 'Доходы за период', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1021, 9611, 'Группировка доходов', 1, 0, 1020, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1022, 9613, 'Плательщик', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1023, 9613, 'Получатель', 2, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1030, 9610, 'Поступления за период', 2, 0, NULL, NULL);
INSERT INTO object_var_values VALUES (1022, 9612, 'PAYER', 0);
INSERT INTO object_var_values VALUES (1023, 9612, 'RECIPIENT', 0);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (1021, 1022, 'Плательщик', 1, 1);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (1021, 1023, 'Получатель', 0, 2);
INSERT INTO web_toolbar_buttons VALUES ('SQUERY_INCOMES', 1, 'TB_CREATE_REPORT', '', 'Сформировать отчет', 'report', 'CreateReport()', 'Button', 0, '');
INSERT INTO obj_prop_values VALUES ('NASTR_REPORT_EDIT_VARIANT', 'BIT_VALUE', -1, '1');
INSERT INTO obj_prop_values VALUES ('NASTR_USE_EDS', 'CASE_VALUE', -1, '0');
GO

CREATE FUNCTION PROP_ID (@cCode varchar(128)) AS
SELECT link FROM s_objects WHERE code = @cCode
GO

CREATE PROCEDURE IsvSqueryCreateVariant @nMode int, @nLink int, @nUser int, @cName nvarchar(254) = NULL, @nVariant int = NULL, @nRes int = NULL OUTPUT AS
INSERT INTO object_var (object, name, orders, users, link_self) SELECT link, ifnull(@cName, 'Вариант'), 1, @nUser, @nLink FROM s_objects WHERE code = 'SQUERY_USER_VARIANT';
SET @nRes = last_insert_rowid()
GO

CREATE PROCEDURE DEL_STEP @cTable varchar(128), @cField varchar(128), @cTempTable varchar(128) AS
DELETE FROM object_var WHERE @cTable = 'OBJECT_VAR' COLLATE NOCASE AND link IN (SELECT LINK FROM @cTempTable)
GO

-- pda.CustomReport and report1 (repmaker): the report generator's pages. pda.CustomReport runs a
-- user's variant of a query report (m_exec_squery_var with the date in @cParams): the variants of
-- pda.ReportsList belong to the report 1110, whose template (NASTR_XL_SHABLON, a file of the site's
-- REPORTS) the generator fills with the rows and the print settings (m_get_print_nastr); a row of
-- TYPE_D draws a chart instead. Templates kept in the database (m_get_shabl_prop): none here, so the
-- procedure answers no result set and the file is read. report1 prints a summary form: the
-- generator's format (rn_get_print_generator: 3 HTML, 1 Excel, 2 OpenOffice, 0 the client macro
-- route), its template (rn_get_name_shablon), its rows (RN_PRINT_SVOD mode 1, without zero sums on
-- @nDelEmpty 1) and head (mode 0).
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9501, 'SQUERY_PDA_REPORTS');
INSERT OR IGNORE INTO s_objects (link, code) VALUES (9601, 'SVOD_FORM1');
INSERT INTO map_objects VALUES (9601, 'Сводная форма 1', 9100);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1110, 9501, 'Отчеты PDA', 1, 0, NULL, NULL);
UPDATE object_var SET link_self = 1110 WHERE link IN (1111, 1112);
INSERT OR REPLACE INTO obj_prop_values VALUES ('SQUERY_PDA_REPORTS', 'NASTR_XL_SHABLON', -1, 'pda_pay');
CREATE TABLE print_nastr (var int NULL, obj varchar(100) NULL, nastr varchar(100) NOT NULL, value nvarchar(255) NULL);
INSERT INTO print_nastr VALUES (1111, NULL, 'REPORT_HEAD', 'Поступления доходов в бюджет');
CREATE TABLE pda_income (dt varchar(8) NOT NULL, name nvarchar(100) NOT NULL, summa money NOT NULL);
INSERT INTO pda_income VALUES ('20260113', 'Налог на доходы физических лиц', 152340.5);
INSERT INTO pda_income VALUES ('20260113', 'Земельный налог', 4120);
INSERT INTO pda_income VALUES ('20260114', 'Земельный налог', 870);
-- ReportUtils.getReportControls: the names of the users of variants (s_users); no rows, as SQLite's
-- UPDATE ... FROM does not tie the code's alias to the table it updates.
CREATE TABLE s_users (uid int PRIMARY KEY, name nvarchar(128) NULL, loginame nvarchar(128) NULL);
CREATE TABLE shabl_rows (shabl varchar(100) NOT NULL, n int NOT NULL, A nvarchar(255) NULL, B nvarchar(255) NULL);
CREATE TABLE svod_print (link bigint PRIMARY KEY, generator varchar(10) NOT NULL, shablon varchar(100) NOT NULL,
  org_name nvarchar(255) NOT NULL, period nvarchar(50) NOT NULL);
INSERT INTO svod_print VALUES (3001, '3', 'svod_form1.xlt', 'Финансовое управление', 'январь 2026');
INSERT INTO svod_print VALUES (3002, '1', 'svod_form1.xlt', 'Финансовое управление', 'февраль 2026');
INSERT INTO svod_print VALUES (3003, '2', 'svod_form1.xlt', 'Финансовое управление', 'март 2026');
CREATE TABLE svod_rows (link bigint NOT NULL, kod varchar(10) NOT NULL, name nvarchar(255) NOT NULL, summa money NOT NULL);
INSERT INTO svod_rows VALUES (3001, '010', 'Доходы', 156460.5);
INSERT INTO svod_rows VALUES (3001, '020', 'Расходы', 0);
INSERT INTO svod_rows VALUES (3002, '010', 'Доходы', 870);
GO

CREATE PROCEDURE m_get_print_nastr @cObj varchar(100) = NULL, @nVar int = NULL AS
SELECT nastr, value FROM print_nastr WHERE var = @nVar OR obj = @cObj
GO

CREATE PROCEDURE m_exec_squery_var @nVar int, @cOtbors nvarchar(4000) = NULL, @cTree nvarchar(4000) = NULL, @cParams nvarchar(4000) = NULL AS
IF @nVar = 1111 SELECT name AS NAME, summa AS SUMMA FROM pda_income WHERE @cParams = '@dDate=''' || dt || '''' ORDER BY summa DESC
IF @nVar = 1112 SELECT 'ColumnChart' AS TYPE_D, 'Остатки на счетах' AS TITLE_D, '40' AS SIZE_D, 1250000 AS "Январь", 980000 AS "Февраль", 0 AS "Март"
GO

CREATE PROCEDURE m_get_shabl_prop @Shabl varchar(100) AS
IF EXISTS (SELECT 1 FROM shabl_rows WHERE shabl = @Shabl) SELECT A, B FROM shabl_rows WHERE shabl = @Shabl ORDER BY n
GO

CREATE FUNCTION rn_get_print_generator @nLink bigint AS
SELECT generator FROM svod_print WHERE link = @nLink
GO

CREATE FUNCTION rn_get_name_shablon @nLink bigint AS
SELECT shablon FROM svod_print WHERE link = @nLink
GO

CREATE PROCEDURE RN_PRINT_SVOD @nLink bigint, @nDelEmpty int, @nMode int, @nPage int AS
IF @nMode = 1 SELECT kod AS KOD, name AS NAME, summa AS SUMMA FROM svod_rows WHERE link = @nLink AND (@nDelEmpty = 0 OR summa <> 0) ORDER BY kod
IF @nMode = 0 SELECT org_name AS ORG_NAME, period AS PERIOD FROM svod_print WHERE link = @nLink
GO

-- FormAzAccState, FormCreateDocument, FormPrimaryEdit: forms of server controls built from the rows
-- of their fields (web_doc_fields; the dictionary method of a field in web_doc_field_methods, which
-- WEB_GET_DOC_FIELD_COLUMNS answers as CONTROL_DICT_METHOD), their settings and table aliases; their records are answered by
-- EDIT (branches DOCUMENT_ACC_STATE, DOCUMENT_SV_ROSPIS_CREATE, PRIMARY_DOC, PRIMARY_DOC_DRAFT).
-- DOCUMENT_ACC_STATE: the account, correspondent, date and draft flag of the state of an account;
-- its SAVE_OBJECT_METHOD_SQL reads them from #acc_state_params and answers the code of the grid's
-- schema, then the rows of the account.
CREATE TABLE acc_state_bo_params (account int, caccount varchar(30), corr int, corr_name nvarchar(255), date varchar(10), draft varchar(1));
INSERT INTO acc_state_bo_params VALUES (NULL, '', NULL, '', '', '0');
INSERT INTO web_doc_settings VALUES ('DOCUMENT_ACC_STATE', 'TITLE', 'Состояние лицевого счета исполнения БО');
INSERT INTO web_doc_settings VALUES ('DOCUMENT_ACC_STATE', 'SQL_EDIT', 'EDIT');
INSERT INTO web_doc_settings VALUES ('DOCUMENT_ACC_STATE', 'SAVE_OBJECT_METHOD_SQL', 'exec ACC_STATE_BO');
INSERT INTO web_doc_aliases VALUES ('DOCUMENT_ACC_STATE', 'ACC_STATE_PARAMS', 1, 0, NULL, 'acc_state_bo_params', NULL);
INSERT INTO web_doc_aliases VALUES ('DOCUMENT_ACC_STATE', 'ACC_STATE_ROWS', 2, 0, NULL, 'acc_state', NULL);
INSERT INTO web_doc_fields VALUES ('DOCUMENT_ACC_STATE', 'FIELD', 'COLUMN_DOC_ACC_STATE_ACCOUNT', '1', 'account', 'caccount', 'Лицевой счет', 'webtextbox', '1');
INSERT INTO web_doc_fields VALUES ('DOCUMENT_ACC_STATE', 'FIELD', 'COLUMN_DOC_ACC_STATE_CORR', '1', 'corr', 'corr_name', 'Корреспондент', 'webtextbox', '1');
INSERT INTO web_doc_fields VALUES ('DOCUMENT_ACC_STATE', 'FIELD', 'COLUMN_DOC_ACC_STATE_DATE', '1', NULL, 'date', 'Дата', 'webdatechooser', '1');
INSERT INTO web_doc_fields VALUES ('DOCUMENT_ACC_STATE', 'FIELD', 'COLUMN_DOC_ACC_STATE_DRAFT', '1', NULL, 'draft', 'Проект', 'checkbox', '1');
INSERT INTO web_doc_fields VALUES ('DOCUMENT_ACC_STATE', 'BUTTON', 'COLUMN_DOC_ACC_STATE_BUTTON', NULL, NULL, NULL, 'Сформировать', 'button', '1');
INSERT INTO web_toolbar_buttons VALUES ('DOCUMENT_ACC_STATE', 1, 'TB_EXCEL', '', 'Выгрузить в Excel', 'excel', 'ExportExcel()', 'Button', 0, '');
INSERT INTO web_doc_settings VALUES ('ACC_STATE_BO_GRID', 'TITLE', 'Движение по лицевому счету');
INSERT INTO web_doc_settings VALUES ('ACC_STATE_BO_GRID', 'GRID_SETTINGS', '<g ps=""><c n="doc" w="200" v="1" o="1" t="Документ" /><c n="sum_in" w="100" v="1" o="2" t="Поступило" /><c n="sum_out" w="100" v="1" o="3" t="Выбыло" /></g>');
INSERT INTO web_doc_fields VALUES ('ACC_STATE_BO_GRID', 'COLUMN', 'ACC_STATE_BO_DOC', '2', NULL, 'doc', 'Документ', 'gc_textbox', '1');
INSERT INTO web_doc_fields VALUES ('ACC_STATE_BO_GRID', 'COLUMN', 'ACC_STATE_BO_SUM_IN', '2', NULL, 'sum_in', 'Поступило', 'gc_moneybox', '1');
INSERT INTO web_doc_fields VALUES ('ACC_STATE_BO_GRID', 'COLUMN', 'ACC_STATE_BO_SUM_OUT', '2', NULL, 'sum_out', 'Выбыло', 'gc_moneybox', '1');
GO

CREATE PROCEDURE ACC_STATE_BO AS
SELECT 'ACC_STATE_BO_GRID' AS grid_code;
SELECT s.doc, s.sum_in, s.sum_out FROM acc_state s WHERE s.account = (SELECT account FROM #acc_state_params) ORDER BY s.ddate
GO

-- DOCUMENT_SV_ROSPIS_CREATE: the consolidated budget list that EXECUTE_SQL_OBJECTS creates (its
-- link and name answered).
CREATE TABLE sv_rospis (link INTEGER PRIMARY KEY, year int NOT NULL, name nvarchar(255) NOT NULL);
INSERT INTO web_doc_settings VALUES ('DOCUMENT_SV_ROSPIS_CREATE', 'TITLE', 'Создание сводной росписи');
INSERT INTO web_doc_settings VALUES ('DOCUMENT_SV_ROSPIS_CREATE', 'SQL_EDIT', 'EDIT');
INSERT INTO web_doc_settings VALUES ('DOCUMENT_SV_ROSPIS_CREATE', 'EXECUTE_SQL_OBJECTS', 'CREATE_SV_ROSPIS @nYear = 2026');
INSERT INTO web_doc_aliases VALUES ('DOCUMENT_SV_ROSPIS_CREATE', 'SV_ROSPIS', 1, 0, 'link', 'sv_rospis', NULL);
INSERT INTO web_doc_settings VALUES ('DOCUMENT_NO_EDIT', 'TITLE', 'Документ без режима редактирования');
GO

CREATE PROCEDURE CREATE_SV_ROSPIS @nYear int AS
INSERT INTO sv_rospis (year, name) VALUES (@nYear, 'Сводная роспись на ' || @nYear || ' год');
SELECT link, name FROM sv_rospis WHERE link = SCOPE_IDENTITY()
GO

-- PRIMARY_DOC: a primary document with its image file (path and name); SAVE_DOC saves the record of
-- #primary_doc (one without a link added under the next link) and answers its link, which the page
-- hands on for signing; LIST lists them. Document 1 keeps its image relative to the site
-- (004_WebBudget/TEMP/primary/schet17.pdf). PRIMARY_DOC_DRAFT is saved from #primary_draft with
-- no link answered; BLOCK_NEWS (A_FormEdit) from #news, answering its link.
CREATE TABLE primary_docs (link int PRIMARY KEY, number varchar(20), date datetime, note nvarchar(255), kind varchar(10), file_path nvarchar(255), file_name nvarchar(255));
INSERT INTO primary_docs VALUES (1, '17', '2026-03-02 00:00:00', 'Счет на оплату', '2', 'TEMP/primary/schet17.pdf', 'schet17.pdf');
INSERT INTO web_doc_settings VALUES ('PRIMARY_DOC', 'TITLE', 'Первичный документ');
INSERT INTO web_doc_settings VALUES ('PRIMARY_DOC', 'SQL_EDIT', 'EDIT');
INSERT INTO web_doc_aliases VALUES ('PRIMARY_DOC', 'PRIMARY_DOC', 1, 0, 'link', 'primary_docs', NULL);
INSERT INTO web_doc_fields VALUES ('PRIMARY_DOC', 'FIELD', 'PRIMARY_NUMBER', '1', NULL, 'number', 'Номер', 'textbox', '1');
INSERT INTO web_doc_fields VALUES ('PRIMARY_DOC', 'FIELD', 'PRIMARY_NOTE', '1', NULL, 'note', 'Содержание', 'textbox', '1');
INSERT INTO web_doc_fields VALUES ('PRIMARY_DOC', 'FIELD', 'PRIMARY_KIND', '1', NULL, 'kind', 'Вид документа', 'combobox', '1');
CREATE TABLE web_doc_field_methods (doc_code varchar(100) NOT NULL, obj_code varchar(100) NOT NULL, method nvarchar(4000) NOT NULL);
INSERT INTO web_doc_field_methods VALUES ('PRIMARY_DOC', 'PRIMARY_KIND', '<Functions><Function Name="getdictarray"><Param Name="cValues" Type="string"><Value>Счет#1@Акт#2@Накладная#3</Value></Param></Function></Functions>');
INSERT INTO web_doc_fields VALUES ('PRIMARY_DOC', 'FIELD', 'PRIMARY_FILE', '1', 'file_path', 'file_name', 'Образ документа', 'webfilechooser', '1');
INSERT INTO web_doc_settings VALUES ('PRIMARY_DOC_DRAFT', 'TITLE', 'Черновик первичного документа');
INSERT INTO web_doc_settings VALUES ('PRIMARY_DOC_DRAFT', 'SQL_EDIT', 'EDIT');
INSERT INTO web_doc_aliases VALUES ('PRIMARY_DOC_DRAFT', 'PRIMARY_DRAFT', 1, 0, 'link', 'primary_docs', NULL);
INSERT INTO web_doc_fields VALUES ('PRIMARY_DOC_DRAFT', 'FIELD', 'PRIMARY_DRAFT_NOTE', '1', NULL, 'note', 'Содержание', 'textbox', '1');
GO

CREATE PROCEDURE SAVE_DOC @cObjCode varchar(100) AS
IF @cObjCode = 'PRIMARY_DOC'
INSERT INTO primary_docs (link) SELECT (SELECT ifnull(max(link), 0) + 1 FROM primary_docs) FROM #primary_doc WHERE link IS NULL;
IF @cObjCode = 'PRIMARY_DOC'
UPDATE #primary_doc SET link = (SELECT max(link) FROM primary_docs) WHERE link IS NULL;
IF @cObjCode = 'PRIMARY_DOC'
UPDATE primary_docs SET number = (SELECT number FROM #primary_doc), note = (SELECT note FROM #primary_doc), kind = (SELECT kind FROM #primary_doc), file_path = (SELECT file_path FROM #primary_doc), file_name = (SELECT file_name FROM #primary_doc) WHERE link = (SELECT link FROM #primary_doc);
IF @cObjCode = 'PRIMARY_DOC'
SELECT p.link FROM primary_docs p WHERE p.link = (SELECT link FROM #primary_doc);
IF @cObjCode = 'PRIMARY_DOC_DRAFT'
UPDATE primary_docs SET note = (SELECT note FROM #primary_draft) WHERE link = (SELECT link FROM #primary_draft)
IF @cObjCode = 'BLOCK_NEWS'
UPDATE block_news SET FULLMSG = (SELECT n.FULLMSG FROM #news n WHERE n.LINK = block_news.LINK) WHERE LINK IN (SELECT LINK FROM #news);
IF @cObjCode = 'BLOCK_NEWS'
SELECT LINK AS link FROM #news
GO

-- FormAzAccState.SaveGridSettings: the grid settings of the user (obj_prop_values, user_id 0).
CREATE PROCEDURE set_val_grid_settings @ObjCode varchar(100), @PropCode varchar(100), @Value nvarchar(4000) AS
DELETE FROM obj_prop_values WHERE obj = @ObjCode AND prop = @PropCode AND user_id = 0;
INSERT INTO obj_prop_values VALUES (@ObjCode, @PropCode, 0, @Value)
GO

-- A_FormPrimaryList (forms2): the title of the primary documents' list and the primary documents
-- of a document class that LIST answers: a document (LINK_SELF empty) and the files under it.
INSERT INTO web_doc_settings VALUES ('DOCUMENT_MODE_PRIMARY_IMAGE', 'TITLE', 'Первичные документы');
CREATE TABLE primary_list_docs (doc_code varchar(100) NOT NULL, LINK int PRIMARY KEY, NAME nvarchar(200), IMAGE varchar(50), LINK_SELF int,
  OBJ_CODE varchar(100), FILENAME nvarchar(260), PATH nvarchar(260), BFLAGS int, NOTE nvarchar(200));
INSERT INTO primary_list_docs VALUES ('PP', 31, 'Платёжное поручение № 17', 'PP', NULL, 'DOCUMENTS_PP', NULL, NULL, 1, NULL);
INSERT INTO primary_list_docs VALUES ('PP', 32, 'Скан', 'JPG', 31, 'PRIMARY_FILE', 'scan.jpg', 'budget\scan.jpg', 0, 'Первая страница');
GO

-- FormAzExecBO (forms2): the form BO_EXEC, its account field and the columns of its grid, the query
-- of the state (SELECT_RECORDS_METHOD_SQL, [<field>.value] stands for the value chosen) and the
-- execution of the budget obligations of an account, one row a contract.
INSERT INTO web_doc_fields VALUES ('BO_EXEC', 'control_class', 'COL_BO_EXEC_ACCOUNT', '1', 'ACCOUNT', 'CACCOUNT', 'Лицевой счёт', 'textbox', '1');
INSERT INTO web_doc_fields VALUES ('BO_EXEC', 'control_class', 'COL_BO_EXEC_DOG', '1', '', 'DOG_NUM', 'Договор', 'gc_textbox', '1');
INSERT INTO web_doc_fields VALUES ('BO_EXEC', 'control_class', 'COL_BO_EXEC_SUMMA', '1', '', 'SUMMA', 'Сумма договора', 'gc_moneybox', '1');
INSERT INTO web_doc_fields VALUES ('BO_EXEC', 'control_class', 'COL_BO_EXEC_PAID', '1', '', 'PAID', 'Исполнено', 'gc_moneybox', '1');
INSERT INTO web_doc_settings VALUES ('BO_EXEC', 'TITLE', 'Исполнение бюджетных обязательств');
INSERT INTO obj_prop_values VALUES ('BO_EXEC', 'SELECT_RECORDS_METHOD_SQL', -1, 'exec BO_EXEC_STATE [col_bo_exec_account.value]');
CREATE TABLE bo_exec (link int PRIMARY KEY, account int NOT NULL, CACCOUNT varchar(20), CORR_NAME nvarchar(200), DOG_NUM nvarchar(50), SUMMA money, PAID money);
INSERT INTO bo_exec VALUES (1, 7, '03000000001', 'ООО Ромашка', '12/26', 10000.00, 2500.50);
INSERT INTO bo_exec VALUES (2, 7, '03000000001', 'ООО Ромашка', '15/26', 3000.00, 0.00);
INSERT INTO bo_exec VALUES (3, 8, '03000000002', 'АО Лютик', '1/26', 500.00, 500.00);
GO

CREATE PROCEDURE BO_EXEC_STATE @nAccount int AS
SELECT CACCOUNT, CORR_NAME, DOG_NUM, SUMMA, PAID FROM bo_exec WHERE account = @nAccount ORDER BY link
GO

-- FormPacketSVDOC (forms2): the form FORM_PACKET_SVDOC (kind of documents with its list of kinds,
-- period, account, the documents to take, the columns of the answer), the rights on the summary documents of both kinds
-- (FORM_D7700248 may be made, FORM_D7703077 not), and the query making the packet
-- (SELECT_RECORDS_METHOD_SQL: [ctable] the #table, [btypedocs] the kinds taken, bit 1 documents,
-- bit 2 other documents) over the documents of the accounts.
INSERT INTO s_objects (link, code) VALUES (9401, 'FORM_D7700248');
INSERT INTO s_objects (link, code) VALUES (9402, 'FORM_D7703077');
INSERT INTO obj_access_rights VALUES (9401, 3);
INSERT INTO web_doc_fields VALUES ('FORM_PACKET_SVDOC', 'control_class', 'COL_FPSVDOC_DOCUMENTS', '1', '', 'DOCUMENTS', 'Вид документов', 'combobox', '1');
INSERT INTO web_doc_fields VALUES ('FORM_PACKET_SVDOC', 'control_class', 'COL_FPSVDOC_PERIOD', '1', '', 'PERIOD', 'Период', 'textbox', '1');
INSERT INTO web_doc_fields VALUES ('FORM_PACKET_SVDOC', 'control_class', 'COL_FPSVDOC_ACCOUNT', '1', '', 'ACCOUNT', 'Лицевой счёт', 'textbox', '1');
INSERT INTO web_doc_fields VALUES ('FORM_PACKET_SVDOC', 'control_class', 'COL_FPSVDOC_FROM_DOCS', '1', '', 'FROM_DOCS', 'По документам', 'checkbox', '1');
INSERT INTO web_doc_fields VALUES ('FORM_PACKET_SVDOC', 'control_class', 'COL_FPSVDOC_FROM_TDOCS', '1', '', 'FROM_TDOCS', 'По прочим документам', 'checkbox', '1');
INSERT INTO web_doc_fields VALUES ('FORM_PACKET_SVDOC', 'control_class', 'COL_FPSVDOC_CACCOUNT', '1', '', 'CACCOUNT', 'Счёт', 'gc_textbox', '1');
INSERT INTO web_doc_fields VALUES ('FORM_PACKET_SVDOC', 'control_class', 'COL_FPSVDOC_DOCS', '1', '', 'DOCS', 'Документов в пакете', 'gc_numeric', '1');
INSERT INTO web_doc_field_methods VALUES ('FORM_PACKET_SVDOC', 'COL_FPSVDOC_DOCUMENTS',
  '<Functions><Function Name="GetDictArray"><Param Name="values" Type="string"><Value>''Документы#1@Прочие документы#2''</Value></Param></Function></Functions>');
INSERT INTO obj_prop_values VALUES ('FORM_PACKET_SVDOC', 'SELECT_RECORDS_METHOD_SQL', -1, 'exec SVDOC_PACKET [ctable], [col_fpsvdoc_account.value], [btypedocs]');
CREATE TABLE svdoc_docs (link int PRIMARY KEY, account int NOT NULL, kind int NOT NULL, CACCOUNT varchar(20));
INSERT INTO svdoc_docs VALUES (1, 7, 1, '03000000001');
INSERT INTO svdoc_docs VALUES (2, 7, 1, '03000000001');
INSERT INTO svdoc_docs VALUES (3, 7, 2, '03000000001');
INSERT INTO svdoc_docs VALUES (4, 8, 1, '03000000002');
GO

CREATE PROCEDURE SVDOC_PACKET @cTable varchar(100), @nAccount int, @bTypeDocs int AS
SELECT CACCOUNT, COUNT(*) AS DOCS FROM svdoc_docs WHERE account = @nAccount AND (kind & @bTypeDocs) <> 0 GROUP BY CACCOUNT
GO

-- FormDictionaryTabs, FormDictKBKselect (forms2): the dictionary of budget classification codes
-- DICTIONARY_BK (records by LIST: link, name; its fields: the columns shown and a field of the
-- extra tab) and its name.
INSERT INTO web_doc_settings VALUES ('DICTIONARY_BK', 'TITLE', 'Бюджетная классификация');
INSERT INTO web_doc_settings VALUES ('DICTIONARY_BK', 'CLOSE_CODE', 'LINK');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_BK', 'control_class', 'COL_DICT_BK_LINK', '1', '', 'LINK', 'Код', 'gc_numeric', '1');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_BK', 'control_class', 'COL_DICT_BK_NAME', '1', '', 'NAME', 'Наименование', 'gc_textbox', '1');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_BK', 'control_class', 'COL_DICT_BK_SUMMA', '1', '', 'SUMMA', 'Сумма', 'textbox', '1');
INSERT INTO list_documents VALUES ('DICTIONARY_BK', 211, '0104 Функционирование правительства');
INSERT INTO list_documents VALUES ('DICTIONARY_BK', 212, '0412 Другие вопросы экономики');
INSERT INTO list_documents VALUES ('DICTIONARY_BK', 213, '0709 Другие вопросы образования');
GO
-- FormReport.aspx and ReportCreate.aspx (report model).
-- FormReport (Allabex.Meta.DomainObjects.Adapters.ReportAdapter): report 1101
-- of SQUERY_PAYMENTS with its objects under link_self = 1101, read through m_get_squery_objects:
-- settings (SQUERY_NASTR), a system setting (SQUERY_SYS_NASTR), a filter (SQUERY_OTBOR) and a
-- grouping (SQUERY_GROUP); property SQUERY_KEY is the code, SQUERY_NASTR_CONTROL the control
-- type, SQUERY_OTBOR_VALUE the value; toolbar SQUERY_TOOLBAR_OBJECT of the report form.
INSERT INTO s_objects (link, code) VALUES (9301, 'SQUERY_NASTR');
INSERT INTO s_objects (link, code) VALUES (9302, 'SQUERY_SYS_NASTR');
INSERT INTO s_objects (link, code) VALUES (9303, 'SQUERY_KEY');
INSERT INTO s_objects (link, code) VALUES (9304, 'SQUERY_NASTR_CONTROL');
INSERT INTO s_objects (link, code) VALUES (9305, 'SQUERY_GROUP');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1101, 1, 'Остатки на счетах', 2, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1102, 9301, 'Дата начала', 1, 0, 1101, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1103, 9301, 'Дата окончания', 2, 0, 1101, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1104, 9302, 'Максимальный период', 3, 0, 1101, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1105, 3, 'Счета', 4, 0, 1101, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1106, 9305, 'Группировка по счетам', 5, 0, 1101, NULL);
INSERT INTO object_var_values VALUES (1102, 9303, 'ddate1', 0);
INSERT INTO object_var_values VALUES (1102, 9304, 'DATEBOX', 0);
INSERT INTO object_var_values VALUES (1102, 6, '01.01.2026', 0);
INSERT INTO object_var_values VALUES (1103, 9303, 'ddate2', 0);
INSERT INTO object_var_values VALUES (1103, 9304, 'DATEBOX', 0);
INSERT INTO object_var_values VALUES (1103, 6, '31.01.2026', 0);
INSERT INTO object_var_values VALUES (1104, 9303, 'SQUERY_MAX_PERIOD', 0);
INSERT INTO object_var_values VALUES (1104, 9304, 'TEXTBOX', 0);
INSERT INTO object_var_values VALUES (1104, 6, '92', 0);
INSERT INTO object_var_values VALUES (1105, 9303, 'account', 0);
INSERT INTO object_var_values VALUES (1105, 5, '1', 0);
INSERT INTO object_var_values VALUES (1105, 6, '40201', 0);
INSERT INTO web_toolbar_buttons VALUES ('SQUERY_TOOLBAR_OBJECT', 1, 'TB_REPORT_RUN', '', 'Сформировать', 'print', 'ReportRun()', 'Button', 0, '');
GO

-- The report (link, name, obj_code), its active variant (none), and whether the user is an
-- administrator (web_user_info.adm); without a link, the report object of the code.
CREATE PROCEDURE web_report_info @cObjCode varchar(100), @nLink int = NULL, @nUser int = 0 AS
SELECT ov.link, ov.name, s.code AS obj_code, NULL AS variant, '' AS variant_name, COALESCE((SELECT adm FROM web_user_info WHERE uid = @nUser), 0) AS is_admin
FROM object_var ov JOIN s_objects s ON s.link = ov.object
WHERE ov.link = @nLink OR (@nLink IS NULL AND s.code = @cObjCode AND ov.link_self IS NULL)
GO

-- ReportCreate: printing the documents DOCUMENTS_LIM_BO (print_lim_bo above)
-- through the report generator: the title (TITLE), the template lim_bo_rep of the site's REPORTS
-- (NASTR_XL_SHABLON) and the print setting REPORT_HEAD (m_get_print_nastr by object).
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_LIM_BO', 'TITLE', -1, 'Лимиты бюджетных обязательств');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_LIM_BO', 'NASTR_XL_SHABLON', -1, 'lim_bo_rep');
INSERT INTO print_nastr VALUES (NULL, 'DOCUMENTS_LIM_BO', 'REPORT_HEAD', 'Лимиты бюджетных обязательств на 2026 год');
GO


-- ReportCreate.aspx (mode=1, a query report) over ReportUtils.getReportControls: report 1040 of
-- SQUERY_PAY_REGISTER (class SQUERY_CLASS, so m_get_squery_objects answers the report's own row)
-- with one setting (SQUERY_NASTR 1041: its code SQUERY_NASTR_CODE, control SQUERY_NASTR_OBJECT,
-- default SQUERY_NASTR_VALUE of no user, saved for the user when SQUERY_NASTR_SAVE is 1), its
-- template (NASTR_XL_SHABLON, a file of the site's REPORTS) and its query m_exec_squery: the
-- incomes of the day given in the parameters (@cParams: '''YYYYMMDD''').
INSERT INTO s_objects (link, code) VALUES (9701, 'SQUERY_PAY_REGISTER');
INSERT INTO s_objects (link, code) VALUES (9702, 'SQUERY_NASTR_CODE');
INSERT INTO s_objects (link, code) VALUES (9703, 'SQUERY_NASTR_OBJECT');
INSERT INTO s_objects (link, code) VALUES (9704, 'SQUERY_NASTR_VALUE');
INSERT INTO s_objects (link, code) VALUES (9705, 'SQUERY_NASTR_SAVE');
INSERT INTO obj_classes VALUES ('SQUERY_PAY_REGISTER', 'SQUERY_CLASS');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1040, 9701, 'Реестр поступлений за день', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (1041, 9301, 'Дата', 1, 0, 1040, NULL);
INSERT INTO object_var_values VALUES (1041, 9702, '@dDate', NULL);
INSERT INTO object_var_values VALUES (1041, 9703, 'DATEBOX', NULL);
INSERT INTO object_var_values VALUES (1041, 9704, '13.01.2026', NULL);
INSERT INTO object_var_values VALUES (1041, 9705, '1', NULL);
INSERT INTO obj_prop_values VALUES ('SQUERY_PAY_REGISTER', 'NASTR_XL_SHABLON', -1, 'pay_register');
GO

CREATE PROCEDURE m_exec_squery @nLink int, @cParams nvarchar(4000) = NULL, @cA nvarchar(4000) = NULL, @cB nvarchar(4000) = NULL, @cOtbors nvarchar(4000) = NULL, @cTree nvarchar(4000) = NULL AS
IF @nLink = 1040 SELECT name AS NAME, summa AS SUMMA FROM pda_income WHERE @cParams = '''' || dt || '''' ORDER BY summa DESC
IF @nLink = 20530 SELECT name AS NAME, summa AS SUMMA FROM pda_income WHERE name LIKE '%' || substr(@cParams, 2, length(@cParams) - 2) || '%' ORDER BY dt, summa DESC
IF @nLink = 20560 SELECT p.name AS NAME, p.summa AS SUMMA FROM pda_income p JOIN income_kinds k ON k.name = p.name WHERE p.dt = substr(@cParams, 2, 8) AND (ifnull(@cOtbors, '') IN ('', '0') OR k.link IN (SELECT record FROM object_var_records WHERE link_up = CAST(@cOtbors AS int))) AND (ifnull(@cTree, '') = '' OR k.tree = CAST(@cTree AS int) OR k.tree IN (SELECT link FROM object_var WHERE link_self = CAST(@cTree AS int))) ORDER BY p.summa DESC
IF @nLink = 20520 SELECT '<incomes date="' || substr(@cParams, 2, 8) || '">' || group_concat('<income name="' || name || '" summa="' || summa || '"/>', '') || '</incomes>' AS name FROM pda_income WHERE @cParams = '''' || dt || ''',1'
GO

-- report service and report modes: the print forms of a report
-- (Allabex PrintAdapter: web_print_templates answers the templates of an object, LINK, obj_name,
-- shablon, CHECKED; web_print_data the rows that a report prints). Report 1040 (the day's incomes)
-- has two print forms, 20560 (below) one; their rows are those of the day of the report's date
-- setting (SQUERY_NASTR_VALUE 9704, the user's own value before the default one).
CREATE TABLE print_templates (link int PRIMARY KEY, obj_code nvarchar(100) NOT NULL, obj_name nvarchar(255), shablon nvarchar(100));
INSERT INTO print_templates VALUES (20501, 'SQUERY_PAY_REGISTER', 'Реестр поступлений', 'pay_register');
INSERT INTO print_templates VALUES (20502, 'SQUERY_PAY_REGISTER', 'Реестр поступлений (кратко)', 'pay_register_short');
INSERT INTO print_templates VALUES (20503, 'SQUERY_INCOME_KINDS', 'Поступления по видам', 'pay_register');
GO

CREATE PROCEDURE web_print_templates @cObjCode nvarchar(100), @cShablon nvarchar(100) = NULL AS
SELECT link AS LINK, obj_name, shablon, 0 AS CHECKED FROM print_templates WHERE obj_code = @cObjCode AND (@cShablon IS NULL OR @cShablon = '' OR shablon = @cShablon) ORDER BY link
GO

CREATE PROCEDURE web_print_data @cObjCode nvarchar(100), @cLink nvarchar(50) = NULL, @cLinks nvarchar(4000) = NULL AS
DECLARE @cDate nvarchar(20) = (SELECT v.value FROM object_var_values v JOIN object_var s ON s.link = v.link_up WHERE s.link_self = CAST(@cLink AS int) AND v.property = 9704 ORDER BY v.users IS NULL, v.users LIMIT 1)
SELECT name AS NAME, summa AS SUMMA FROM pda_income WHERE dt = substr(@cDate, 7, 4) || substr(@cDate, 4, 2) || substr(@cDate, 1, 2) ORDER BY summa DESC
GO

-- ReportCreate mode 3 (the report's XML, the column name of its query's first row, into a file of
-- XmlTemp): report 20520 with its date setting (as 1040's) whose query (m_exec_squery, its last
-- parameter 1: the XML form) answers the day's incomes as one XML text.
INSERT INTO s_objects (link, code) VALUES (20520, 'SQUERY_INCOME_XML');
INSERT INTO obj_classes VALUES ('SQUERY_INCOME_XML', 'SQUERY_CLASS');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20520, 20520, 'Поступления за день (XML)', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20521, 9301, 'Дата', 1, 0, 20520, NULL);
INSERT INTO object_var_values VALUES (20521, 9702, '@dDate', NULL);
INSERT INTO object_var_values VALUES (20521, 9703, 'DATEBOX', NULL);
INSERT INTO object_var_values VALUES (20521, 9704, '13.01.2026', NULL);
INSERT INTO object_var_values VALUES (20521, 9705, '1', NULL);
GO

-- report.aspx's change of variant: report 20530 (the incomes whose name holds the text of its
-- setting @cName, a TEXTBOX saved for the user) uses variants (SQUERY_USE_VARIANT 1): the user's
-- variants 20534 and 20535 each hold a value for the setting (object SQUERY_USER_NASTR, link_state
-- the setting), which ISV_GET_SQUERY_VARIANTS answers for the chosen variant (its objects, their
-- values) and applyVariant puts into the form.
INSERT INTO s_objects (link, code) VALUES (20530, 'SQUERY_INCOME_NAME');
INSERT INTO s_objects (link, code) VALUES (20550, 'SQUERY_USE_VARIANT');
INSERT INTO s_objects (link, code) VALUES (20551, 'SQUERY_USER_NASTR');
INSERT INTO obj_classes VALUES ('SQUERY_INCOME_NAME', 'SQUERY_CLASS');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20530, 20530, 'Поступления по наименованию', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20531, 9301, 'Наименование', 1, 0, 20530, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20534, 8, 'Вариант налоги', 1, 5, 20530, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20535, 8, 'Вариант земля', 2, 5, 20530, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20536, 20551, 'Наименование', 1, 5, 20534, 20531);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20537, 20551, 'Наименование', 1, 5, 20535, 20531);
INSERT INTO object_var_values VALUES (20530, 20550, '1', NULL);
INSERT INTO object_var_values VALUES (20531, 9702, '@cName', NULL);
INSERT INTO object_var_values VALUES (20531, 9703, 'TEXTBOX', NULL);
INSERT INTO object_var_values VALUES (20531, 9704, 'доход', NULL);
INSERT INTO object_var_values VALUES (20531, 9705, '1', NULL);
INSERT INTO object_var_values VALUES (20536, 9704, 'Налог', 5);
INSERT INTO object_var_values VALUES (20537, 9704, 'Земельный', 5);
GO

CREATE PROCEDURE ISV_GET_SQUERY_VARIANTS @nLink int, @nUser int = NULL, @nVariant int = NULL AS
SELECT ov.link, s.code AS obj_code, ov.name, ov.link_self, ov.link_state, ov.users FROM object_var ov JOIN s_objects s ON s.link = ov.object
WHERE ov.link = @nVariant OR (ov.link_self = @nVariant AND EXISTS (SELECT 1 FROM object_var r WHERE r.link = @nVariant AND r.link_self = @nLink));
SELECT v.link_up, v.property, v.value, s.code AS prop_code, v.users FROM object_var_values v JOIN s_objects s ON s.link = v.property JOIN object_var ov ON ov.link = v.link_up
WHERE ov.link_self = @nVariant
GO

-- A report with a filter and a tree (ReportOtbor, ReportTree): report 20560, the incomes of a day
-- (setting @dDate) of the kinds (income_kinds) chosen in its filter 20562 (SQUERY_OTBOR "Виды
-- доходов", key kind, dictionary DICTIONARY_INCOME_KIND, its records in object_var_records) and under
-- the node chosen in its tree 20563 (SQUERY_LINK_TREE, key tree, nodes: 20570 and the nodes under it;
-- the user's choice is kept as a SQUERY_LINK_USER_TREE).
CREATE TABLE income_kinds (link int PRIMARY KEY, name nvarchar(100) NOT NULL, tree int NOT NULL);
INSERT INTO income_kinds VALUES (20580, 'Налог на доходы физических лиц', 20571);
INSERT INTO income_kinds VALUES (20581, 'Земельный налог', 20572);
INSERT INTO s_objects (link, code) VALUES (20560, 'SQUERY_INCOME_KINDS');
INSERT INTO s_objects (link, code) VALUES (20552, 'INCOME_GROUP');
INSERT INTO s_objects (link, code) VALUES (20553, 'SQUERY_OTBOR_DICTIONARY');
INSERT INTO s_objects (link, code) VALUES (20554, 'SQUERY_LINK_USER_TREE');
INSERT INTO obj_classes VALUES ('SQUERY_INCOME_KINDS', 'SQUERY_CLASS');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20560, 20560, 'Поступления по видам', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20561, 9301, 'Дата', 1, 0, 20560, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20562, 3, 'Виды доходов', 2, 0, 20560, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20563, 7, 'Группы доходов', 3, 0, 20560, 20570);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20570, 20552, 'Все доходы', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20571, 20552, 'Налоги на доходы', 1, 0, 20570, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (20572, 20552, 'Налоги на имущество', 2, 0, 20570, NULL);
INSERT INTO object_var_values VALUES (20561, 9702, '@dDate', NULL);
INSERT INTO object_var_values VALUES (20561, 9703, 'DATEBOX', NULL);
INSERT INTO object_var_values VALUES (20561, 9704, '13.01.2026', NULL);
INSERT INTO object_var_values VALUES (20561, 9705, '1', NULL);
INSERT INTO object_var_values VALUES (20562, 9303, 'kind', NULL);
INSERT INTO object_var_values VALUES (20562, 5, '1', NULL);
INSERT INTO object_var_values VALUES (20562, 20553, 'DICTIONARY_INCOME_KIND', NULL);
INSERT INTO object_var_values VALUES (20563, 9303, '@tree', NULL);
INSERT INTO object_var_records VALUES (20562, 20580);
INSERT INTO object_var_records VALUES (20562, 20581);
GO

-- dictionaries and exchange: the dictionary of economic classification codes DICT_KOSGU
-- (LIST: link the close code, name the open code as text), the users listed by the dictionary's
-- user mode (web_get_users_list: login and full name), the edit mode of DICTIONARY_BK (its choice
-- form kbkselect), the budget obligations read by the BK form (SELECT_DOC_7700281_CHANGES: the
-- obligation of the link in @cWhere 'r2.link=N', with the number @cNum_BO when one is given) and the
-- columns of the account movement list (ACC_STATE_MOVE: the list of an account's variant, 'ACC_STATE_MOVE <account>').
INSERT INTO web_doc_settings VALUES ('DICT_KOSGU', 'TITLE', 'КОСГУ');
INSERT INTO web_doc_settings VALUES ('DICT_KOSGU', 'OPEN_CODE', 'name');
INSERT INTO web_doc_settings VALUES ('DICT_KOSGU', 'CLOSE_CODE', 'link');
INSERT INTO web_doc_fields VALUES ('DICT_KOSGU', 'TextBox', 'NAME', 'NAME', NULL, 'NAME', 'Код и наименование', 'textbox', '1');
INSERT INTO list_documents VALUES ('DICT_KOSGU', 19001, '211 Заработная плата');
INSERT INTO list_documents VALUES ('DICT_KOSGU', 19002, '213 Начисления на выплаты по оплате труда');
INSERT INTO list_documents VALUES ('DICT_KOSGU', 19003, '226 Прочие работы, услуги');
INSERT INTO web_doc_settings VALUES ('DICTIONARY_BK', 'SQL_EDIT', 'EDIT');
INSERT INTO web_doc_fields SELECT 'ACC_STATE_MOVE ' || a.account, 'TextBox', f.code, f.code, NULL, f.code, f.title, 'textbox', '1'
FROM (SELECT DISTINCT account FROM acc_state_move) a, (SELECT 1 AS ord, 'DATE' AS code, 'Дата' AS title UNION SELECT 2, 'NOTE', 'Примечание' UNION SELECT 3, 'SUMMA', 'Сумма') f ORDER BY a.account, f.ord;
CREATE TABLE doc_7700281 (link int PRIMARY KEY, num_bo nvarchar(50) NOT NULL, date_bo datetime NOT NULL, summa money NOT NULL, corr3 int NULL, account3 int NULL);
INSERT INTO doc_7700281 VALUES (19015, 'БО-15', '2026-03-01 00:00:00', 125000.75, 31, 11);
INSERT INTO doc_7700281 VALUES (19016, 'БО-16', '2026-03-02 00:00:00', 4800, 32, 12);
GO

CREATE PROCEDURE web_get_users_list AS
SELECT u.name AS NAME, f.fio AS FIO FROM sysusers u LEFT JOIN users_fio f ON f.login = u.name WHERE u.uid > 1 ORDER BY u.name
GO

CREATE PROCEDURE SELECT_DOC_7700281_CHANGES @nEditMode int, @nContractLink int, @cDate varchar(10), @cNum_BO nvarchar(50), @cFields nvarchar(4000) = '', @cFrom nvarchar(4000) = '', @cWhere nvarchar(4000) = '' AS
SELECT link AS LINK, num_bo AS NUM_BO, date_bo AS DATE_BO, summa AS SUMMA, corr3 AS CORR3, account3 AS ACCOUNT3 FROM doc_7700281
WHERE (@cWhere = 'r2.link=' || link OR @cWhere LIKE 'r2.link=' || link || ' %') AND (ifnull(@cNum_BO, '') = '' OR num_bo = @cNum_BO)
GO

-- dictionaries and exchange: the lots of an XML file (FormImportXml: #prod_table, one
-- column a tag of <prod>) added as rows to the chosen procurement plans (GZW_ADD_ROWS_IN_PLAN,
-- @cLinks the plans) or imported as documents (GZW_IMPORT_DOC); @cRes 'ok' or the reason.
CREATE TABLE gzw_plans (link int PRIMARY KEY, name nvarchar(255) NOT NULL);
INSERT INTO gzw_plans VALUES (19012, 'План закупок школы № 3 на 2026 год');
INSERT INTO gzw_plans VALUES (19013, 'План закупок школы № 5 на 2026 год');
CREATE TABLE gzw_plan_rows (link INTEGER PRIMARY KEY, plan int NOT NULL, name nvarchar(255) NULL, summa money NULL);
CREATE TABLE gzw_import_docs (link INTEGER PRIMARY KEY, name nvarchar(255) NULL, summa money NULL);
GO

CREATE PROCEDURE GZW_ADD_ROWS_IN_PLAN @cProdTable varchar(100), @cRes varchar(8000) OUTPUT, @cLinks varchar(8000) = NULL AS
INSERT INTO gzw_plan_rows (plan, name, summa) SELECT p.link, t.name, t.summa FROM gzw_plans p, @cProdTable t WHERE ',' || @cLinks || ',' LIKE '%,' || p.link || ',%' ORDER BY p.link;
SET @cRes = CASE WHEN @@ROWCOUNT = 0 THEN 'Не выбраны планы закупок для добавления строк.' ELSE 'ok' END
GO

CREATE PROCEDURE GZW_IMPORT_DOC @cProdTable varchar(100), @cRes varchar(8000) OUTPUT, @cLinks varchar(8000) = NULL AS
INSERT INTO gzw_import_docs (name, summa) SELECT name, summa FROM @cProdTable;
SET @cRes = CASE WHEN @@ROWCOUNT = 0 THEN 'В файле нет лотов.' ELSE 'ok' END
GO

-- dictionaries and exchange: the "smart import" of a package's files (FormSmartImport
-- through ImportService): web_eod_import takes one file (@bContent, text lines
-- 'номер|сумма|получатель' in windows-1251, as the exchange files are written), adds its
-- documents to eod_import_docs under the object @cObjCode and answers the protocol (xmlheader, one
-- row a document).
CREATE TABLE eod_import_docs (link INTEGER PRIMARY KEY, obj_code varchar(100) NOT NULL, file_name nvarchar(255) NOT NULL, num nvarchar(50) NOT NULL, summa money NULL, name nvarchar(255) NULL);
GO

CREATE PROCEDURE web_eod_import @cObjCode varchar(100), @cProtocolCode varchar(100) = NULL, @cFileName nvarchar(255), @bContent varbinary(8000), @bArchive int = 0, @bDirect int = 1 AS
DECLARE @nLast int = (SELECT ifnull(max(link), 0) FROM eod_import_docs);
INSERT INTO eod_import_docs (obj_code, file_name, num, summa, name)
SELECT @cObjCode, @cFileName, substr(line, 1, instr(line, '|') - 1), substr(r1, 1, instr(r1, '|') - 1), substr(r1, instr(r1, '|') + 1)
FROM (SELECT line, substr(line, instr(line, '|') + 1) AS r1 FROM (WITH RECURSIVE l(line, rest) AS (SELECT '', replace(CAST(@bContent AS varchar(8000)), char(13), '') || char(10)
  UNION ALL SELECT substr(rest, 1, instr(rest, char(10)) - 1), substr(rest, instr(rest, char(10)) + 1) FROM l WHERE rest <> '') SELECT line FROM l WHERE line LIKE '%|%|%'));
SELECT 'Протокол импорта документов' AS xmlheader, num AS [Номер], printf('%.2f', summa) AS [Сумма], name AS [Получатель], 'Принят' AS [Результат] FROM eod_import_docs WHERE link > @nLast ORDER BY link
GO

-- dictionaries and exchange: the signing routes of doc_eod_save.aspx: the signing
-- algorithm (NASTR_ALGO_CRYPT: the chosen number before '#'), the texts to sign of the links under
-- @RID (SIGNGETTEXT over eds_text; DOCUMENTS_IMG keeps its files on the upload service), the
-- signatures posted back (web_sign_DocsSign: @xmlLinks <Links><Link Link=".." Signature=".."/>..),
-- their removal (DOC_SIGN_DELETE) and the data of a DBF package (web_eod_save: the list of the
-- package's tables, then the rows of each, for the links of @xmlconfig <Links><Link Link=".."/>..).
INSERT INTO obj_prop_values VALUES ('NASTR_ALGO_CRYPT', 'CASE_VALUE', -1, '1#ГОСТ Р 34.10-2012#RSA');
INSERT INTO eds_text VALUES ('DOCUMENTS_IMG', 19031, 'budget/scan.txt', 1, NULL);
INSERT INTO eds_text VALUES ('DOCUMENTS_IMG', 19032, 'budget/scan19.txt', 1, NULL);
CREATE TABLE eod_save_bo (link int PRIMARY KEY, num nvarchar(20) NOT NULL, ddate varchar(10) NOT NULL, name nvarchar(100) NOT NULL, summa money NOT NULL);
INSERT INTO eod_save_bo VALUES (701, '17', '10.03.2026', 'Школа № 5', 90000.00);
INSERT INTO eod_save_bo VALUES (702, '18', '11.03.2026', 'Школа № 7', 50000.00);
GO

CREATE PROCEDURE SIGNGETTEXT @ObjCode varchar(100), @RID varchar(36), @Mode varchar(20) = 'SIGN', @isSlimClient int = 0 AS
SELECT t.link AS link, t.text AS text FROM eds_text t JOIN SYS_LINK l ON l.link = t.link AND l.rid = @RID WHERE t.doc_code = @ObjCode ORDER BY t.link
GO

CREATE PROCEDURE web_sign_DocsSign @cDocCode varchar(100), @xmlLinks ntext, @out varchar(100) OUTPUT AS
SELECT CAST(substr(item, 7, instr(substr(item, 7), '"') - 1) AS int) AS link, substr(sig, 1, instr(sig, '"') - 1) AS sign INTO #sign_links
FROM (SELECT item, substr(item, instr(item, 'Signature="') + 11) AS sig FROM (WITH RECURSIVE x(item, rest) AS (SELECT NULL, @xmlLinks
  UNION ALL SELECT substr(rest, instr(rest, '<Link ') + 6, instr(substr(rest, instr(rest, '<Link ') + 6), '>') - 1), substr(rest, instr(rest, '<Link ') + 6) FROM x WHERE instr(rest, '<Link ') > 0)
  SELECT item FROM x WHERE item IS NOT NULL));
INSERT INTO eds_signatures (doc_code, link, sign) SELECT @cDocCode, link, sign FROM #sign_links WHERE sign <> '';
SET @out = (SELECT count(*) FROM #sign_links WHERE sign <> '');
SELECT 'Подписание документов' AS xmlheader, link AS [Документ], CASE WHEN sign <> '' THEN 'Подписан' ELSE 'Нет подписи' END AS [Результат] FROM #sign_links ORDER BY link
GO

CREATE PROCEDURE DOC_SIGN_DELETE @ObjCode varchar(100), @RID varchar(36) AS
SELECT 'Удаление подписей' AS xmlheader, l.link AS [Документ], (SELECT count(*) FROM eds_signatures s WHERE s.doc_code = @ObjCode AND s.link = l.link) AS [Удалено подписей]
FROM SYS_LINK l WHERE l.rid = @RID ORDER BY l.link;
DELETE FROM eds_signatures WHERE doc_code = @ObjCode AND link IN (SELECT link FROM SYS_LINK WHERE rid = @RID)
GO

CREATE PROCEDURE web_eod_save @cTable varchar(100), @cDocCode varchar(100), @xmlconfig ntext, @filenameload varchar(100) OUTPUT, @filenameserver varchar(100) OUTPUT, @pathtosave varchar(500) OUTPUT, @emailserver varchar(100) OUTPUT AS
SET @filenameload = 'BO' || strftime('%d%m', 'now');
SET @filenameserver = (SELECT value FROM obj_prop_values WHERE obj = 'NASTR_EOD_FILENAME' AND prop = 'CHAR_VALUE');
SET @pathtosave = (SELECT value FROM obj_prop_values WHERE obj = 'NASTR_EOD_PATH' AND prop = 'CHAR_VALUE');
SET @emailserver = (SELECT value FROM obj_prop_values WHERE obj = 'NASTR_EOD_EMAIL' AND prop = 'CHAR_VALUE');
SELECT '[BO]' AS name WHERE @cDocCode = 'DOCUMENTS_BO';
SELECT b.num AS NUM, b.ddate AS DDATE, b.name AS NAME, b.summa AS SUMMA FROM eod_save_bo b
WHERE @cDocCode = 'DOCUMENTS_BO' AND @xmlconfig LIKE '%<Link Link="' || b.link || '"%' ORDER BY b.link
GO

-- prints and reports: the prints izm_br, Rep1np18, SVod28n and
-- PrintReestr, a document class with two print variants of the user (ChoicePrintVariant), the sums
-- of a summary report of a document class (FormSelectedReports) and the rows of form 3003 (report1).
-- izm_br.aspx: changes of the budget list (DOCUMENTS_IZM_BR) by quarters, one row a document.
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_BR', 'PRINT_SELECT_RECORDS_SQL', -1, 'exec print_izm_br ''[m.TempTable]''');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_BR', 'NASTR_XL_FOOTER', -1, 'Главный бухгалтер BUH_FIO');
CREATE TABLE print_izm_br (link int PRIMARY KEY, number varchar(20), date datetime, corr3_name nvarchar(200), caccount3 varchar(20),
  csrcf varchar(10), srcf_n nvarchar(100), basis nvarchar(200), note nvarchar(200), kbk varchar(20),
  summa3 money, kv_1 money, kv_2 money, kv_3 money, kv_4 money);
INSERT INTO print_izm_br VALUES (20001, '21', '2026-03-16 00:00:00', 'Школа № 5', '03101', '01', 'Местный бюджет', 'Решение № 12',
  'Ремонт спортзала', '07507024219900001', 40000, 0, 40000, 0, 0);
INSERT INTO print_izm_br VALUES (20002, '22', '2026-03-17 00:00:00', 'Школа № 5', '03101', '01', 'Местный бюджет', 'Решение № 12',
  'Учебники', '07507024219900002', 12000, 3000, 3000, 3000, 3000);
GO

CREATE PROCEDURE print_izm_br @cTable varchar(100) AS
SELECT d.* FROM print_izm_br d JOIN @cTable t ON t.link = d.link ORDER BY t.REC_ORDER
GO

-- Rep1np18.aspx: notices on payments to be made more precise (DOCUMENTS_1NP18), one row a document.
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_1NP18', 'PRINT_SELECT_RECORDS_SQL', -1, 'exec print_1np18 ''[m.TempTable]''');
CREATE TABLE print_1np18 (link int PRIMARY KEY, date datetime, plat_passp nvarchar(100), plat_name nvarchar(200), plat_inn varchar(12),
  date_pd datetime, number_pd varchar(20), summa_pd money);
INSERT INTO print_1np18 VALUES (20011, '2026-04-20 00:00:00', NULL, 'ООО Книга', '7709876543', '2026-04-15 00:00:00', '245', 1500.5);
INSERT INTO print_1np18 VALUES (20012, '2026-04-21 00:00:00', '4510 123456', 'Смирнов П.А.', '770112345678', '2026-04-16 00:00:00', '250', 320);
GO

CREATE PROCEDURE print_1np18 @cTable varchar(100) AS
SELECT d.* FROM print_1np18 d JOIN @cTable t ON t.link = d.link ORDER BY t.REC_ORDER
GO

-- SVod28n.aspx: received reports (REPORTs: date, correspondent s_corr) and their rows by parts
-- (DOCUMENTS_FNREP, [nLink] = the report); the footer's variables (dbo.ReplaceRepVars).
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_FNREP', 'PRINT_SELECT_RECORDS_SQL', -1, 'exec print_fnrep [nLink]');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_FNREP', 'NASTR_XL_FOOTER', -1, 'Руководитель BOSS_FIO' || char(13) || char(10) || 'Главный бухгалтер BUH_FIO');
CREATE TABLE s_corr (link int PRIMARY KEY, name nvarchar(254) NOT NULL, population int);
INSERT INTO s_corr VALUES (20021, 'Администрация района', NULL);
INSERT INTO s_corr VALUES (20022, 'Администрация поселения', NULL);
CREATE TABLE REPORTs (link int PRIMARY KEY, date_in datetime, corr_in int);
INSERT INTO REPORTs VALUES (20031, '2026-04-01 00:00:00', 20021);
INSERT INTO REPORTs VALUES (20032, '2026-05-01 00:00:00', 20022);
CREATE TABLE fnrep_rows (link_up int NOT NULL, part int NOT NULL, code varchar(10) NOT NULL, name nvarchar(255), summa money);
INSERT INTO fnrep_rows VALUES (20031, 1, '010', 'Доходы', 520000);
INSERT INTO fnrep_rows VALUES (20031, 2, '200', 'Расходы', 480000);
INSERT INTO fnrep_rows VALUES (20031, 3, '450', 'Результат исполнения', 40000);
INSERT INTO fnrep_rows VALUES (20032, 1, '010', 'Доходы', 61000);
GO

CREATE PROCEDURE print_fnrep @nLink int AS
SELECT part, code, name, summa FROM fnrep_rows WHERE link_up = @nLink ORDER BY part, code
GO

CREATE FUNCTION ReplaceRepVars @cText nvarchar(4000) AS
SELECT replace(replace(@cText, 'BOSS_FIO', ifnull((SELECT value FROM obj_prop_values WHERE obj = 'NASTR_REPORT_BOSS_NAME' AND prop = 'CHAR_VALUE' AND user_id = -1), '')),
  'BUH_FIO', ifnull((SELECT value FROM obj_prop_values WHERE obj = 'NASTR_REPORT_BUH_NAME' AND prop = 'CHAR_VALUE' AND user_id = -1), ''))
GO

-- PrintReestr.aspx: the registry of the payment orders (print_payment_orders above) put into the
-- #table @cTableLink, as one XML answer (ROOT/PP).
INSERT INTO print_payment_orders (link, number, date, summa, corr_n1, corr_n2, note1) VALUES (20041, '246', '2026-04-16 00:00:00', 820,
  'Отдел образования', 'ООО Кровля', 'Оплата ремонта кровли по смете');
GO

CREATE PROCEDURE web_eod_save_sample_2_repxml @cTableLink varchar(100) AS
SELECT '<ROOT>' || ifnull(group_concat(pp, ''), '') || '</ROOT>' AS XML FROM (SELECT '<PP NUMBER="' || d.number || '" DATE="' || strftime('%d.%m.%Y', d.date)
  || '" SUMMA="' || printf('%.2f', d.summa) || '" PLAT="' || d.corr_n1 || '" POL="' || d.corr_n2 || '" NOTE="' || d.note1 || '"/>' AS pp
  FROM print_payment_orders d JOIN @cTableLink t ON t.link = d.link ORDER BY d.number)
GO

-- ChoicePrintVariant.aspx: the budget user's print variants of the changes of limits
-- (NASTR_XL_USER_SHABLON, lines "name:template" of the site's REPORTS), printed by ReportCreate.
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_LIM_BO', 'TITLE', -1, 'Изменение лимитов бюджетных обязательств');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_IZM_LIM_BO', 'NASTR_XL_USER_SHABLON', 5,
  'По получателям:lim_bo_rep' || char(13) || char(10) || 'По кодам классификации:lim_bo_kbk');
INSERT INTO print_nastr VALUES (NULL, 'DOCUMENTS_IZM_LIM_BO', 'REPORT_HEAD', 'Изменение лимитов бюджетных обязательств на 2026 год');
GO

-- FormSelectedReports.aspx (fSvodReports): the summary report of incomes (object 20050) by parts
-- (razdel) and rows (orders) for a correspondent and a period (yyyymmdd), or of all the
-- correspondents for the consolidated budget (codeDoc DOCUMENTS_SVOD_...); its grid settings
-- (get_val_grid_settings: none here, so the tabs are named by their parts).
INSERT INTO s_objects (link, code, name) VALUES (20050, 'DOCUMENTS_INCOMES', 'Сводный отчёт о доходах');
INSERT INTO svod_sumnumstr VALUES (20050, 'SUMMA');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_INCOMES', 'DOCUMENT_TYPE', -1, '6');
CREATE TABLE svod_values (code varchar(100) NOT NULL, corr int NOT NULL, ddate varchar(8) NOT NULL, razdel int NOT NULL, orders int NOT NULL,
  link int NOT NULL, name nvarchar(255) NOT NULL, summa money NOT NULL);
INSERT INTO svod_values VALUES ('DOCUMENTS_INCOMES', 31, '20261105', 0, 1, 20051, 'Налог на доходы физических лиц', 1200.5);
INSERT INTO svod_values VALUES ('DOCUMENTS_INCOMES', 31, '20261120', 0, 1, 20051, 'Налог на доходы физических лиц', 800);
INSERT INTO svod_values VALUES ('DOCUMENTS_INCOMES', 31, '20261110', 1, 2, 20052, 'Арендная плата', 350);
INSERT INTO svod_values VALUES ('DOCUMENTS_INCOMES', 32, '20261110', 0, 1, 20051, 'Налог на доходы физических лиц', 5000);
INSERT INTO svod_values VALUES ('DOCUMENTS_INCOMES', 31, '20261201', 0, 1, 20051, 'Налог на доходы физических лиц', 700);
GO

-- The sums of a summary report: without @linkRep the rows of a document class for FormSelectedReports
-- (svod_values), with it the sections of a district on the map for FormMapDetails (map_svod).
CREATE PROCEDURE VJ_REPORT_SVOD_VALUE @linkRep int = NULL, @corr_In varchar(20), @dDateBegin varchar(8), @dDateEnd varchar(8), @codeDoc varchar(100) = NULL,
  @codeDocStr varchar(100) = NULL, @sumNumStr varchar(255) = NULL, @mode int = 0, @fields varchar(1000) = NULL, @from varchar(1000) = NULL,
  @where varchar(1000) = NULL, @order varchar(1000) = NULL, @group varchar(1000) = NULL AS
IF @linkRep IS NULL
SELECT razdel, orders, link, name AS NAME, sum(summa) AS SUMMA FROM svod_values
WHERE @codeDoc IN (code, replace(code, 'DOCUMENTS_', 'DOCUMENTS_SVOD_')) AND (@codeDoc LIKE 'DOCUMENTS_SVOD_%' OR corr = @corr_In)
  AND ddate BETWEEN @dDateBegin AND @dDateEnd AND @sumNumStr = 'SUMMA'
GROUP BY razdel, orders, link, name ORDER BY razdel, orders
IF @linkRep IS NOT NULL
SELECT corr AS link, name, code, cbkexp, razdel, bar, gr, orders, s1 AS c8, 0 AS c9, 0 AS c10, 0 AS c11, 0 AS c12, 0 AS c13, 0 AS c14, 0 AS c15, 0 AS c16, 0 AS c17, 0 AS c18, 0 AS c19, 0 AS c20, 0 AS c21, 0 AS c22, 0 AS c23, s2 AS c24, 0 AS c25, 0 AS c26, 0 AS c27, 0 AS c28, 0 AS c29, 0 AS c30, 0 AS c31, 0 AS c32, 0 AS c33, 0 AS c34, 0 AS c35, 0 AS c36, 0 AS c37, 0 AS c38, 0 AS c39, s3 AS c40, 0 AS c41, 0 AS c42, 0 AS c43, 0 AS c44, 0 AS c45, 0 AS c46, 0 AS c47, 0 AS c48, 0 AS c49, 0 AS c50, 0 AS c51, 0 AS c52, 0 AS c53, 0 AS c54, 0 AS c55
FROM map_svod WHERE corr = CAST(@corr_In AS int) AND strftime('%Y%m%d', date) BETWEEN @dDateBegin AND @dDateEnd ORDER BY razdel, orders
GO

CREATE PROCEDURE get_val_grid_settings @cObjCode varchar(100) AS
SELECT value FROM obj_prop_values WHERE obj = @cObjCode AND prop = 'GRID_SETTINGS' AND user_id IN (0, -1) ORDER BY user_id DESC LIMIT 1
GO

-- report1.aspx: the rows of form 3003 (the .fods of generator 2).
INSERT INTO svod_rows VALUES (3003, '010', 'Доходы', 98000);
INSERT INTO svod_rows VALUES (3003, '020', 'Расходы', 76500.25);
GO


-- maps, info portal, widgets: the head's map workstation MAP_1
-- (FormMaps.aspx, ControlPanel.aspx, FormMapDetails, FormMapPlanChart, FormMapInpayments): its
-- settings, its dictionary of districts (s_corr with the values of s_corr_app: the district's colour
-- on images/map_raion.bmp DICTIONARY_COLOR_IMNS, its name REFERENCE_NOTE, its database REFERENCE_BASE)
-- and the dictionary's schema; the figures of a district (VJ_REPORT_DRAMEVIA: income, expenses, the
-- latest day up to @date; @mode 1 the districts together), their population (VJ_REPORT_DRAMEVIA_ATE),
-- the form of budget execution (VJ_REPORT_SVOD_VALUE: sections 1-3, a row's sum in the first column
-- of its section), the menu of a district (get_Map_Menu_New: items of every colour and of @color)
-- and the inpayments by branch of the economy (stat, get_stat over the branches of the #table; the
-- district -1, as the workstation's button asks, all districts).
INSERT INTO s_objects (link, code) VALUES (21010, 'DICTIONARY_COLOR_IMNS');
INSERT INTO s_objects (link, code) VALUES (21011, 'REFERENCE_NOTE');
INSERT INTO s_objects (link, code) VALUES (21012, 'REFERENCE_BASE');
INSERT INTO obj_prop_values VALUES ('MAP_1', 'DICTIONARY', -1, 'DICTIONARY_MAP_RAION');
INSERT INTO obj_prop_values VALUES ('MAP_1', 'FIELD_DATA', -1, 'COLOR');
INSERT INTO obj_prop_values VALUES ('MAP_1', 'SELECT_RECORDS_METHOD_SQL', -1, 'VJ_REPORT_DRAMEVIA');
INSERT INTO obj_prop_values VALUES ('MAP_1', 'MAP_CLIENT', -1, 'images/map_raion.bmp');
INSERT INTO obj_prop_values VALUES ('MAP_1', 'MAP_SERVER', -1, '/images/map_raion.bmp');
INSERT INTO obj_prop_values VALUES ('MAP_1', 'TITLE', -1, 'Исполнение бюджетов районов');
INSERT INTO obj_prop_values VALUES ('MAP_1', 'CLOSE_CODE', -1, 'CORR');
INSERT INTO obj_prop_values VALUES ('DICTIONARY_MAP_RAION', 'SELECT_RECORDS_METHOD_SQL', -1, 'select 0 AS CHECKED, sc.link AS CORR, sc.name AS NOTE, cast(a.value as int) AS COLOR, '''' AS DBNAME from s_corr sc join s_corr_app a on a.link_up = sc.link and a.object = dbo.obj_id(''DICTIONARY_COLOR_IMNS'') order by sc.link');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_MAP_RAION', 'CheckBox', 'DICTIONARY_MAP_RAION', '', 'CORR', 'CHECKED', 'M', 'checkbox', '1');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_MAP_RAION', 'TextBox', 'DICTIONARY_MAP_RAION', '', 'CORR', 'NOTE', 'Организация', 'textbox', '1');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_MAP_RAION', 'TextBox', 'DICTIONARY_MAP_RAION', '', 'CORR', 'CORR', 'Код', 'textbox', '0');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_MAP_RAION', 'TextBox', 'DICTIONARY_MAP_RAION', '', 'CORR', 'COLOR', 'Цвет', 'textbox', '0');
INSERT INTO s_corr VALUES (21001, 'Администрация Северного района', 48250);
INSERT INTO s_corr VALUES (21002, 'Администрация Южного района', 1234567);
ALTER TABLE s_corr_app ADD COLUMN orders int;
INSERT INTO s_corr_app VALUES (21001, 21010, '16711680', 1);
INSERT INTO s_corr_app VALUES (21001, 21011, 'Северный район', 1);
INSERT INTO s_corr_app VALUES (21002, 21010, '32768', 1);
INSERT INTO s_corr_app VALUES (21002, 21011, 'Южный район', 1);
CREATE TABLE map_plan (corr int NOT NULL, ord int NOT NULL, date datetime NOT NULL, name nvarchar(200) NOT NULL, plan money, isp money, color int);
INSERT INTO map_plan VALUES (21001, 1, '2026-11-30 00:00:00', 'Доходы', 5000000, 4200000.5, 1);
INSERT INTO map_plan VALUES (21001, 2, '2026-11-30 00:00:00', 'Расходы', 4800000, 3600000, 2);
INSERT INTO map_plan VALUES (21001, 1, '2027-01-31 00:00:00', 'Доходы', 5200000, 400000, 1);
INSERT INTO map_plan VALUES (21001, 2, '2027-01-31 00:00:00', 'Расходы', 5000000, 300000, 2);
INSERT INTO map_plan VALUES (21002, 1, '2026-11-30 00:00:00', 'Доходы', 3000000, 3150000, 1);
INSERT INTO map_plan VALUES (21002, 2, '2026-11-30 00:00:00', 'Расходы', 2900000, 2000000, 2);
CREATE TABLE map_svod (corr int NOT NULL, date datetime NOT NULL, razdel int NOT NULL, orders int NOT NULL, name nvarchar(200) NOT NULL,
  code varchar(10), cbkexp varchar(20), bar varchar(10), gr varchar(10), s1 money, s2 money, s3 money);
INSERT INTO map_svod VALUES (21001, '2026-11-30 00:00:00', 1, 1, 'Налоговые и неналоговые доходы', '010', '00010000000000000000', '', '', 4200000.5, 0, 0);
INSERT INTO map_svod VALUES (21001, '2026-11-30 00:00:00', 2, 1, 'Общегосударственные вопросы', '200', '00001000000000000000', '', '', 0, 3600000, 0);
INSERT INTO map_svod VALUES (21001, '2026-11-30 00:00:00', 3, 1, 'Источники финансирования дефицита', '500', '00090000000000000000', '', '', 0, 0, -600000.5);
INSERT INTO map_svod VALUES (21002, '2026-11-30 00:00:00', 1, 1, 'Налоговые и неналоговые доходы', '010', '00010000000000000000', '', '', 3150000, 0, 0);
INSERT INTO map_svod VALUES (21002, '2027-01-31 00:00:00', 1, 1, 'Налоговые и неналоговые доходы', '010', '00010000000000000000', '', '', 90000, 0, 0);
CREATE TABLE map_menu_new (link int PRIMARY KEY, item int NULL, note nvarchar(200) NOT NULL, jsfunc varchar(254) NULL, color int NULL);
INSERT INTO map_menu_new VALUES (21001, NULL, 'Отчёты', NULL, NULL);
INSERT INTO map_menu_new VALUES (21002, 21001, 'Поступления по районам', 'OpenReportFromOtherServer(''INPAY_MAP'',[corr])', NULL);
INSERT INTO map_menu_new VALUES (21003, NULL, 'Исполнение бюджета', 'OpenFormDetails([corr])', NULL);
INSERT INTO map_menu_new VALUES (21004, 21001, 'Поступления по отраслям', 'OpenFormInpayments([corr])', 16711680);
CREATE TABLE stat (corr int NOT NULL, otrasl int NOT NULL, date datetime NOT NULL, sum_mes money, sum_obl money);
INSERT INTO s_objects (link, code) VALUES (21013, 'REPORT_SVOD');
INSERT INTO map_objects VALUES (21013, 'Сводный отчёт района', 9100);
CREATE TABLE s_navigator (link int PRIMARY KEY, object int NOT NULL);
INSERT INTO s_navigator VALUES (21014, 21013);
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD', 'SELECT_RECORDS_METHOD_SQL', -1, 'svod_map_list');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD', 'CLOSE_CODE', -1, 'LINK');
INSERT INTO obj_prop_values VALUES ('REPORT_SVOD', 'LINKED_OBJECT_CODE', -1, 'REPORT_SVOD_MAP');
INSERT INTO stat VALUES (21001, 1, '2026-01-05 00:00:00', 1250000, 2500000);
INSERT INTO stat VALUES (21001, 1, '2026-01-12 00:00:00', 250000, 500000);
INSERT INTO stat VALUES (21001, 3, '2026-01-10 00:00:00', 750000, 1500000);
INSERT INTO stat VALUES (21001, 2, '2026-01-09 00:00:00', 400000, 800000);
INSERT INTO stat VALUES (21001, 3, '2025-12-30 00:00:00', 999000, 999000);
INSERT INTO stat VALUES (21001, 3, '2026-01-20 00:00:00', 999000, 999000);
INSERT INTO stat VALUES (21002, 2, '2026-01-11 00:00:00', 3000000, 6000000);
GO

CREATE PROCEDURE VJ_REPORT_DRAMEVIA @corr int, @date varchar(8), @mode int = 0 AS
IF @mode = 1
SELECT name AS NAME, sum(plan) AS PLAN, sum(isp) AS ISP, round(sum(isp) * 100.0 / sum(plan), 1) AS PROC, max(date) AS DATE, min(color) AS COLOR
FROM map_plan WHERE date = (SELECT max(date) FROM map_plan WHERE strftime('%Y%m%d', date) <= @date) GROUP BY ord, name ORDER BY ord
ELSE
SELECT name AS NAME, plan AS PLAN, isp AS ISP, round(isp * 100.0 / plan, 1) AS PROC, date AS DATE, color AS COLOR
FROM map_plan WHERE corr = @corr AND date = (SELECT max(date) FROM map_plan WHERE corr = @corr AND strftime('%Y%m%d', date) <= @date) ORDER BY ord
GO

CREATE PROCEDURE svod_map_list @nLink int = NULL AS
SELECT LINK_DOC AS LINK, LINK_DOC AS link_saved_form, NAME_ORG AS NAME FROM map_raions WHERE @nLink IS NULL OR LINK_DOC = @nLink
GO

CREATE PROCEDURE VJ_REPORT_DRAMEVIA_ATE AS
SELECT link AS ate, population AS SUMMA FROM s_corr
GO


CREATE PROCEDURE get_Map_Menu_New @UserID int, @color int AS
SELECT link AS Link, note AS Note, jsfunc AS JSFunc FROM map_menu_new WHERE item IS NULL AND (color IS NULL OR color = @color) ORDER BY link;
SELECT link AS Link, note AS Note, jsfunc AS JSFunc, item AS Item FROM map_menu_new WHERE item IS NOT NULL AND (color IS NULL OR color = @color) ORDER BY link
GO

CREATE PROCEDURE get_stat @cTable varchar(100), @nCorr int, @cDate varchar(8), @nCapacity int = 0, @nMode int = 0 AS
SELECT o.name AS name, sum(s.sum_mes) / (CASE @nCapacity WHEN 1 THEN 1000.0 WHEN 2 THEN 1000000.0 ELSE 1 END) AS sum_mes,
  sum(s.sum_obl) / (CASE @nCapacity WHEN 1 THEN 1000.0 WHEN 2 THEN 1000000.0 ELSE 1 END) AS sum_obl
FROM stat s JOIN otrasl o ON o.id = s.otrasl JOIN @cTable t ON t.link = s.otrasl
WHERE (s.corr = @nCorr OR @nCorr = -1) AND strftime('%Y%m%d', s.date) BETWEEN substr(@cDate, 1, 4) || '0101' AND @cDate GROUP BY o.id, o.name ORDER BY o.id
GO

-- The information portal (FormInfoPortal, LIST above): the dates of the news, the accounts of the
-- accounts block (link of the account, correspondent, current balance БР_ТЕК and credit КР), the
-- integer values of sys_values, the block's title; the table widgets of widget.aspx (wi_show above:
-- the columns, the rows, the account of the widget's state link) and the day's changes
-- (WI_FINANCE_DAY) that WI_ACCSTATE shows beside its sums.
ALTER TABLE block_news ADD COLUMN DATE datetime;
UPDATE block_news SET DATE = '2026-11-20 00:00:00' WHERE LINK = 1;
INSERT INTO block_news VALUES (21001, 'Новый порядок учёта', 'С 01.12.2026 заявки принимаются в электронном виде.', '2026-12-01 00:00:00');
INSERT INTO block_news VALUES (21002, 'Плановые работы', 'Сервер недоступен 05.12.2026 с 20:00 до 22:00.', '2026-11-25 00:00:00');
ALTER TABLE sys_values ADD COLUMN [int] int;
CREATE TABLE portal_accounts (link_acc int NOT NULL, corr int NOT NULL, account varchar(30) NOT NULL, br_tek money, kr money);
INSERT INTO portal_accounts VALUES (43427, 1657018, '40204810000000000001', 1500000.75, 200000.25);
INSERT INTO portal_accounts VALUES (43427, 1657018, '40204810000000000002', 82000, 0);
INSERT INTO portal_accounts VALUES (43427, 21001, '40204810000000000003', 99000, 0);
INSERT INTO web_doc_settings VALUES ('BLOCK_ACCOUNTS', 'TITLE', 'Остатки на счетах');
INSERT INTO wi_widgets VALUES ('WI_ACCSTATE', 'Состояние лицевого счёта');
INSERT INTO wi_widgets VALUES ('WI_FINANCE_DAY', 'Движение за день');
CREATE TABLE wi_widget_columns (code varchar(50) NOT NULL, ord int NOT NULL, field_data varchar(50) NOT NULL, title nvarchar(100), type int, tooltip nvarchar(200));
INSERT INTO wi_widget_columns VALUES ('WI_ACCSTATE', 1, 'name', 'Вид средств', 1, '');
INSERT INTO wi_widget_columns VALUES ('WI_ACCSTATE', 2, 'ost', 'Остаток', 2, 'Остаток на счёте');
INSERT INTO wi_widget_columns VALUES ('WI_ACCSTATE', 3, 'rash', 'Расход', 3, 'Кассовый расход');
INSERT INTO wi_widget_columns VALUES ('WI_FINANCE_DAY', 1, 'name', 'Вид средств', 1, '');
INSERT INTO wi_widget_columns VALUES ('WI_FINANCE_DAY', 2, 'ost', 'Изменение остатка', 2, 'Изменение остатка');
CREATE TABLE wi_widget_rows (code varchar(50) NOT NULL, ord int NOT NULL, name nvarchar(100), dep int, ost money, rash money);
INSERT INTO wi_widget_rows VALUES ('WI_ACCSTATE', 1, 'Субсидия на задание', 1, 1500000.5, 250000);
INSERT INTO wi_widget_rows VALUES ('WI_ACCSTATE', 2, 'Целевая субсидия', 2, 320000, 80000.75);
INSERT INTO wi_widget_rows VALUES ('WI_FINANCE_DAY', 1, 'Субсидия на задание', 1, 15000, 0);
INSERT INTO wi_widget_rows VALUES ('WI_FINANCE_DAY', 2, 'Целевая субсидия', 2, -2500.25, 2500.25);
CREATE TABLE wi_widget_accounts (code varchar(50) NOT NULL, as_link int, date datetime, account int, baccount int, corr int);
INSERT INTO wi_widget_accounts VALUES ('WI_ACCSTATE', 21020, '2026-12-01 00:00:00', 21021, 7, 0);
GO


-- procurement and signing: the guest logins (web_gz_guest with the password each page
-- passes: FormLoginAdd "<GUEST_PASSWORD>", UserRegister "GUEST_PASSWORD"; guest with an empty one,
-- UserRegister.SetBaseUrl), the registration files of a supplier (Object_Credit rows of
-- DOCUMENTS_GZW_CORR_FILES: corr the supplier), whether an INN and name are taken, the signs of
-- credit documents saved (DOC_ANALITIC_SAVE_CREDIT) and a second contract with two KBK and products.
INSERT INTO stub_logins VALUES ('web_gz_guest', 'GUEST_PASSWORD');
INSERT INTO stub_logins VALUES ('guest', '');
INSERT INTO sysusers VALUES (22010, 0, 'guest');
INSERT INTO web_user_info VALUES (22010, 0, 0);
ALTER TABLE Object_Credit ADD COLUMN corr int NULL;
ALTER TABLE Object_Credit ADD COLUMN object int NULL;
INSERT INTO s_objects (link, code) VALUES (22001, 'DOCUMENTS_GZW_CORR_FILES');
INSERT INTO gzw_users VALUES (22301, 'stroysnab', 'md5hash', 'Юридическое лицо', 'ООО "Стройснаб"', '7702000002', '2');
INSERT INTO s_corr_app (link_up, object, value) VALUES (22301, 9001, 'stroysnab');
INSERT INTO Object_Credit (link_up, object_dict, req, corr, object) VALUES (22101, 22001, 0, 301, 22001);
INSERT INTO Object_Credit (link_up, object_dict, req, corr, object) VALUES (22102, 22001, 0, 22301, 22001);
INSERT INTO Object_Credit (link_up, object_dict, req) VALUES (22501, 30, 1);
INSERT INTO Object_Credit (link_up, object_dict, req) VALUES (22502, 30, 1);
INSERT INTO Object_Credit (link_up, object_dict, req) VALUES (22501, 30, 2);
INSERT INTO gzw_contract_info (link, TODAY, PREDMET, NUMBER, GRBS, POST_NAME, POST_INN, ZAKAZ_NAME, ZAKAZ_INN, CENA,
  kbk_code, kbk_name, kbk_sum, zbp_s_grbs, zbp_s_min, prod_inc, prod_name, prod_izm, prod_count)
VALUES (22402, '13.12.2026', 'Ремонт спортзала', 'К-22/2026', 'Управление образования', 'ООО "Стройснаб"', '7702000002',
  'Школа № 2', '7702000003', 80000.00, '07020000000' || char(10) || '07090000000',
  'Общее образование' || char(10) || 'Другие вопросы образования', '50000.00' || char(10) || '30000.00', 80000.00, 75000.00,
  '1' || char(10) || '2', 'Краска' || char(10) || 'Линолеум', 'кг' || char(10) || 'м2', '120.0000' || char(10) || '45.5000');
GO

CREATE FUNCTION GZW_IS_INN_NAME_GZ (@cInn varchar(12), @cName nvarchar(255)) AS
SELECT CAST(count(*) AS varchar(1)) FROM gzw_users WHERE inn = @cInn AND name = @cName
GO

-- FormAnalitics.SaveSigns for credit documents: as DOC_ANALITIC_SAVE, over Object_Credit.
CREATE PROCEDURE DOC_ANALITIC_SAVE_CREDIT @cTable varchar(128), @cDocCode varchar(128), @cChecks varchar(128) AS
DELETE FROM Object_Credit WHERE object_dict = obj_id('DICTIONARY_ANALITIC') AND link_up IN (SELECT LINK FROM @cTable)
  AND req IN (SELECT NOTE FROM @cChecks WHERE checked <> 2);
INSERT INTO Object_Credit (link_up, object_dict, req)
SELECT l.LINK, obj_id('DICTIONARY_ANALITIC'), c.NOTE FROM @cTable l, @cChecks c WHERE c.checked = 1
GO

-- document forms: A_FormEdit's control of a posted document before its save
-- (CONTROL_DOC over the form's #tables, here #news of BLOCK_NEWS): the protocol's rows (xmlheader,
-- the remark, resolution: 1 - the document is not saved, 2 - it may be saved all the same; the
-- hardest first), no rows when there is nothing to remark; a news item to edit. The primary
-- documents of a second payment order (18001) and a cash order (18003) related to it, for LIST.
-- object_var_records gets the column link that SelectOtbors orders by; its dictionary of districts
-- (DICTIONARY_RAION: the shown field, CLOSE_CODE and OPEN_CODE) and a filter (18021) of a query
-- report (18020) with two districts chosen.
INSERT INTO block_news VALUES (18001, 'Отчётность', 'Сдача отчётности до 10 числа.', NULL);
INSERT INTO primary_list_docs VALUES ('PP', 18001, 'Платёжное поручение № 18', 'PP', NULL, 'DOCUMENTS_PP', NULL, NULL, 1, NULL);
INSERT INTO primary_list_docs VALUES ('PP', 18002, 'Счёт', 'JPG', 18001, 'PRIMARY_FILE', 'schet18.jpg', 'budget\schet18.jpg', 0, NULL);
INSERT INTO doc_relation VALUES (18003, 1, NULL, 'Заявка на кассовый расход № 18', 'DOC_CASH_ORDER', 18003, '12', NULL);
INSERT INTO doc_relation VALUES (18003, 2, 1, 'Платёжное поручение № 18', 'PP', 18001, '14', NULL);
ALTER TABLE object_var_records ADD COLUMN link int;
INSERT INTO s_objects (link, code) VALUES (18010, 'QUERY_RAIONS');
INSERT INTO s_objects (link, code) VALUES (18011, 'QUERY_OTBOR_VALUE');
INSERT INTO s_objects (link, code) VALUES (18012, 'QUERY_OTBOR_CHECK');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (18020, 18010, 'Поступления по районам', 1, 0, NULL, NULL);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (18021, 18010, 'Районы', 1, 0, 18020, NULL);
INSERT INTO object_var_records (link_up, record, link) VALUES (18021, 1, 18001);
INSERT INTO object_var_records (link_up, record, link) VALUES (18021, 2, 18002);
INSERT OR IGNORE INTO obj_prop_values VALUES ('DICTIONARY_RAION', 'CLOSE_CODE', -1, 'LINK_DOC');
INSERT OR IGNORE INTO obj_prop_values VALUES ('DICTIONARY_RAION', 'OPEN_CODE', -1, 'NAME_ORG');
INSERT INTO web_doc_fields VALUES ('DICTIONARY_RAION', 'COLUMN', 'RAION_NAME_ORG', '1', NULL, 'NAME_ORG', 'Район', 'textbox', '4');
-- A second filter (29501) of that report with both districts chosen, the later one saved first.
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state) VALUES (29501, 18010, 'Районы (2)', 2, 0, 18020, NULL);
INSERT INTO object_var_records (link_up, record, link) VALUES (29501, 2, 29502);
INSERT INTO object_var_records (link_up, record, link) VALUES (29501, 1, 29503);
GO

CREATE PROCEDURE CONTROL_DOC @cObjCode varchar(100) AS
IF @cObjCode = 'BLOCK_NEWS'
SELECT 'Протокол контроля' AS xmlheader, n.LINK AS link, 'Не заполнен текст новости' AS remark, '1' AS resolution FROM #news n WHERE ifnull(n.FULLMSG, '') = ''
UNION ALL
SELECT 'Протокол контроля', n.LINK, 'Текст новости короче 10 знаков', '2' FROM #news n WHERE length(n.FULLMSG) BETWEEN 1 AND 9
ORDER BY 4
GO

-- user settings and editors: the settings of objects with their names
-- and types (admin_Obj_Prop_Value over obj_props: CODE, NAME, DATA_TYPE, VALUE, OBJ_DICT - the
-- dictionary of a refer setting, ALLOW 4 - the user's own value), the code of an object by its
-- link (dbo.obj_code), the personal accounts (DICTIONARY_PERSONAL_ACCOUNT, listed by LIST) and the
-- fields of dictionaries (GET_OBJECT_FIELDS: VISIBLE bit 0 - a column of the choice grid).
INSERT INTO s_objects (link, code, name) VALUES (21501, 'DICTIONARY_PERSONAL_ACCOUNT', 'Лицевые счета');
INSERT INTO s_objects (link, code, name) VALUES (21502, 'NASTR_DEFAULT_PERSONAL_ACCOUNT', 'Лицевой счет по умолчанию');
INSERT INTO s_objects (link, code, name) VALUES (21503, 'DICTIONARY_OPERATIONS', 'Операции');
CREATE TABLE personal_accounts (account int PRIMARY KEY, caccount varchar(20) NOT NULL, name nvarchar(255) NOT NULL);
INSERT INTO personal_accounts VALUES (21511, '03123000001', 'Администрация района');
INSERT INTO personal_accounts VALUES (21512, '03123000002', 'Управление образования');
INSERT INTO personal_accounts VALUES (21513, '03123000003', 'Управление культуры');
INSERT INTO obj_prop_values VALUES ('DICTIONARY_PERSONAL_ACCOUNT', 'CLOSE_CODE', -1, 'ACCOUNT');
CREATE TABLE obj_props (obj_code varchar(100) NOT NULL, prop_code varchar(100) NOT NULL, name nvarchar(250) NOT NULL,
  data_type varchar(20) NOT NULL, obj_dict int NULL, orders int NOT NULL);
INSERT INTO obj_props VALUES ('NASTR_DEFAULT_PERSONAL_ACCOUNT', 'USED_VALUES_02', 'Лицевой счет по умолчанию', 'refer', 21501, 1);
INSERT INTO obj_props VALUES ('DOCUMENTS_0531775', 'NASTR_OPERATIONS', 'Операции документа', 'refer', 21503, 1);
INSERT INTO obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_LONG_YEAR', 'Год четырьмя цифрами', 'bit', NULL, 1);
INSERT INTO obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_PAD_KOP', 'Копейки нулями', 'bit', NULL, 2);
INSERT INTO obj_props VALUES ('DOCUMENTS_0401002', 'NASTR_VIEW_OPER', 'Вид операции', 'varchar', NULL, 3);
CREATE TABLE object_fields (obj_code varchar(100) NOT NULL, orders int NOT NULL, field_data varchar(100) NOT NULL,
  title nvarchar(250) NOT NULL, visible int NOT NULL);
INSERT INTO object_fields VALUES ('DICTIONARY_PERSONAL_ACCOUNT', 1, 'CHECKED', 'Выбор', 1);
INSERT INTO object_fields VALUES ('DICTIONARY_PERSONAL_ACCOUNT', 2, 'CACCOUNT', 'Лицевой счет', 3);
INSERT INTO object_fields VALUES ('DICTIONARY_PERSONAL_ACCOUNT', 3, 'NAME', 'Наименование', 1);
INSERT INTO object_fields VALUES ('DICTIONARY_PERSONAL_ACCOUNT', 4, 'ACCOUNT', 'Код', 2);
INSERT INTO object_fields VALUES ('DICTIONARY_OPERATIONS', 1, 'CHECKED', 'Выбор', 1);
INSERT INTO object_fields VALUES ('DICTIONARY_OPERATIONS', 2, 'NAME', 'Операция', 1);
GO

CREATE PROCEDURE admin_Obj_Prop_Value @LinkClass int = 0, @CodeObject varchar(100), @Adm int = 0, @CodeProperty varchar(100) = NULL, @User_id int = NULL AS
SELECT p.prop_code AS CODE, p.name AS NAME, p.data_type AS DATA_TYPE,
  CASE WHEN p.data_type IN ('refer', 'refer_02')
    THEN 'Выбрано записей: ' || (SELECT count(*) FROM obj_prop_records r WHERE r.obj_code = p.obj_code AND r.prop_code = p.prop_code AND r.uid IN (ifnull(@User_id, -1), -1))
    ELSE (SELECT v.value FROM obj_prop_values v WHERE v.obj = p.obj_code AND v.prop = p.prop_code AND v.user_id IN (ifnull(@User_id, -1), -1) ORDER BY v.user_id DESC LIMIT 1) END AS VALUE,
  p.obj_dict AS OBJ_DICT,
  CASE WHEN ifnull(@User_id, -1) <> -1 AND (EXISTS (SELECT 1 FROM obj_prop_values v WHERE v.obj = p.obj_code AND v.prop = p.prop_code AND v.user_id = @User_id)
    OR EXISTS (SELECT 1 FROM obj_prop_records r WHERE r.obj_code = p.obj_code AND r.prop_code = p.prop_code AND r.uid = @User_id)) THEN 4 ELSE 0 END AS ALLOW
FROM obj_props p WHERE p.obj_code = @CodeObject AND (@CodeProperty IS NULL OR p.prop_code = @CodeProperty)
ORDER BY p.orders
GO

CREATE FUNCTION obj_code (@nLink int) AS
SELECT code FROM (SELECT link AS obj_link, code FROM s_objects) WHERE obj_link = @nLink
GO

CREATE PROCEDURE GET_OBJECT_FIELDS @cObj varchar(100) AS
SELECT field_data AS FIELD_DATA, title AS TITLE, visible AS VISIBLE FROM object_fields WHERE obj_code = @cObj ORDER BY orders
GO

-- The row-format editor (UserSettingsFmtEdit): the fields a document sends (NASTR_SEND_FMT, one a
-- line), the tree of its conditions (NASTR_SEND_FLD, "$...$": a condition "<field><op><value>#",
-- its parts padded with char(127); "#" alone - none) and their on/off flags (NASTR_SEND_STR), the
-- query chosen (NASTR_FMT_SELECT), and the fields that a condition may test (R_EDIT_USLOV: NAME,
-- CODE, EXE - the query of a field's dictionary, its name in double quotes).
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401003', 'NASTR_SEND_FMT', -1, 'NUMBER' || char(13) || char(10) || 'SUMMA');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401003', 'NASTR_SEND_FLD', -1, '$' || char(127) || 'SUMMA' || char(127) || '>' || char(127) || '100' || char(127) || '#$');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401003', 'NASTR_SEND_STR', -1, '$1$');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401003', 'NASTR_FMT_SELECT', -1, 'SYS_Q1');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_SEND_FMT', -1, 'DATE');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_SEND_FLD', -1, '$#$');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_SEND_STR', -1, '$0$');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_0401002', 'NASTR_FMT_SELECT', -1, 'SYS_Q2');
INSERT OR IGNORE INTO obj_prop_values VALUES ('DICTIONARY_OPERATIONS', 'MSG_SEL_NONE', -1, 'Операции не выбраны');
INSERT OR IGNORE INTO obj_prop_values VALUES ('DICTIONARY_OPERATIONS', 'MSG_SEL_SOME', -1, 'Выбрано операций');
INSERT OR IGNORE INTO obj_prop_values VALUES ('DICTIONARY_OPERATIONS', 'MSG_SEL_ALL', -1, 'Все операции');
CREATE TABLE edit_uslov (doc_code varchar(100) NOT NULL, orders int NOT NULL, name nvarchar(250) NOT NULL, code varchar(100) NOT NULL, exe nvarchar(1000) NOT NULL);
INSERT INTO edit_uslov VALUES ('DOCUMENTS_0401003', 1, 'Сумма', 'SUMMA', '');
INSERT INTO edit_uslov VALUES ('DOCUMENTS_0401003', 2, 'Операция', 'OPER', 'exec LIST "DICTIONARY_OPERATIONS"');
INSERT INTO edit_uslov VALUES ('DOCUMENTS_0401002', 1, 'Дата', 'DATE', '');
GO

CREATE PROCEDURE R_EDIT_USLOV @cDoc varchar(100) AS
SELECT name AS NAME, code AS CODE, exe AS EXE FROM edit_uslov WHERE doc_code = @cDoc ORDER BY orders
GO

-- The automaton of operations (OPER_EDIT) of the payment order DOCUMENTS_0401060: its variables
-- (AUTO_FIELD_OPER: the source type and source of each; the payment request DOCUMENTS_0401061 has
-- the same, and no operations), an operation with a function (AND) over a condition on a variable
-- (AUTO_EXPR: its operator, value and the records chosen) and one without conditions, the objects
-- of functions and conditions and their properties, the functions offered (AUTO_OPERATOR_CLASS),
-- the users' simple queries (SQUERY_USER: object_var rows with a code SYS_...). An INSERT into
-- object_var answers the new row's LINK, as the database's trigger does (stub_insert_answers: the
-- stand-in adds "RETURNING <answer>" to a batch's INSERT into such a table, or to one in the text
-- given to sp_executesql).
CREATE TABLE stub_insert_answers (table_name varchar(100) PRIMARY KEY COLLATE NOCASE, answer varchar(200) NOT NULL);
INSERT INTO stub_insert_answers VALUES ('object_var', 'link AS LINK');
ALTER TABLE object_var ADD COLUMN code varchar(30);
INSERT INTO s_objects (link, code, name) VALUES (21521, 'AUTO_EXPR', 'Условие');
INSERT INTO s_objects (link, code, name) VALUES (21522, 'AUTO_OPERATOR_AND', 'И');
INSERT INTO s_objects (link, code, name) VALUES (21523, 'AUTO_OPERATOR_OR', 'ИЛИ');
INSERT INTO s_objects (link, code, name) VALUES (21524, 'AUTO_OPERATOR_NOT', 'НЕ');
INSERT INTO s_objects (link, code, name) VALUES (21525, 'AUTO_OPERATOR_CODE', 'Код функции');
INSERT INTO s_objects (link, code, name) VALUES (21526, 'AUTO_EXPR_OPERATOR', 'Оператор условия');
INSERT INTO s_objects (link, code, name) VALUES (21527, 'AUTO_EXPR_VALUE', 'Значение условия');
INSERT INTO s_objects (link, code, name) VALUES (21528, 'AUTO_FIELD_CODE', 'Код переменной');
INSERT INTO s_objects (link, code, name) VALUES (21529, 'SQUERY_USER', 'Простые запросы пользователей');
INSERT INTO s_objects (link, code, name) VALUES (21541, 'DOCUMENTS_0401060', 'Платежное поручение');
INSERT INTO obj_class_members VALUES ('AUTO_OPERATOR_CLASS', 'AUTO_OPERATOR_AND');
INSERT INTO obj_class_members VALUES ('AUTO_OPERATOR_CLASS', 'AUTO_OPERATOR_OR');
INSERT INTO obj_class_members VALUES ('AUTO_OPERATOR_CLASS', 'AUTO_OPERATOR_NOT');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21531, 9183, 'Сумма платежа', 1, 0, NULL, NULL, 'SUMMA');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21532, 9183, 'Вид платежа', 2, 0, NULL, NULL, 'KIND');
INSERT INTO object_var_values VALUES (21531, 9184, 'Поле документа', 0);
INSERT INTO object_var_values VALUES (21531, 9185, 'SUMMA', 0);
INSERT INTO object_var_values VALUES (21532, 9184, 'Список значений', 0);
INSERT INTO object_var_values VALUES (21532, 9185, 'Бюджетный,Небюджетный', 0);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21551, 9181, NULL, 1, 0, NULL, NULL, '');
INSERT INTO object_var_records (link_up, record) VALUES (21551, 7);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21552, 21522, 'AND', NULL, 0, 21551, NULL, '');
INSERT INTO object_var_values VALUES (21552, 21525, 'AND', 0);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21553, 21521, 'Условие', NULL, 0, 21552, 21531, '');
INSERT INTO object_var_values VALUES (21553, 9184, 'Поле документа', 0);
INSERT INTO object_var_values VALUES (21553, 21526, '>', 0);
INSERT INTO object_var_values VALUES (21553, 9185, 'SUMMA', 0);
INSERT INTO object_var_values VALUES (21553, 21527, '1000', 0);
INSERT INTO t_obj_var VALUES (21541, 21531);
INSERT INTO t_obj_var VALUES (21541, 21532);
INSERT INTO t_obj_var VALUES (21541, 21551);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21554, 9181, NULL, 2, 0, NULL, NULL, '');
INSERT INTO object_var_records (link_up, record) VALUES (21554, 8);
INSERT INTO t_obj_var VALUES (21541, 21554);
INSERT INTO s_objects (link, code, name) VALUES (21542, 'DOCUMENTS_0401061', 'Платежное требование');
INSERT INTO t_obj_var VALUES (21542, 21531);
INSERT INTO t_obj_var VALUES (21542, 21532);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21561, 21529, 'Платежи за день', 1, 0, NULL, NULL, 'SYS_Q1');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21562, 21529, 'Остатки счетов', 2, 0, NULL, NULL, 'SYS_Q2');
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code) VALUES (21563, 21529, 'Мой запрос', 3, 5, NULL, NULL, 'USR_Q3');
GO

-- The postings of operations (DICTIONARY_PROV: its select method answers CDEBIT, SUBC_CBK1,
-- CCREDIT, SUBC_CBK2, PROV_NAME of the postings of the operation named in @cWhere as "OPER=<n>";
-- t_oper binds postings to operations), printed with the automaton.
INSERT INTO obj_prop_values VALUES ('DICTIONARY_PROV', 'MSG_SEL_ONE', -1, 'MSG(sname)');
INSERT INTO obj_prop_values VALUES ('DICTIONARY_PROV', 'SELECT_RECORDS_METHOD_SQL', -1, 'exec SELECT_DICT_PROV');
CREATE TABLE s_prov (link int PRIMARY KEY, code varchar(20) NOT NULL, sname nvarchar(80) NOT NULL, cdebit varchar(20) NOT NULL,
  subc_cbk1 varchar(20) NOT NULL, ccredit varchar(20) NOT NULL, subc_cbk2 varchar(20) NOT NULL);
INSERT INTO s_prov VALUES (21571, 'П1', 'Поступление доходов', '40101', '111', '40201', '211');
INSERT INTO s_prov VALUES (21572, 'П2', 'Возврат доходов', '40201', '211', '40101', '111');
INSERT INTO s_prov VALUES (21573, 'П3', 'Кассовый расход', '40201', '225', '30405', '000');
CREATE TABLE t_oper (link int PRIMARY KEY, prov int NOT NULL, oper int NOT NULL);
INSERT INTO t_oper VALUES (21581, 21571, 7);
INSERT INTO t_oper VALUES (21582, 21572, 7);
INSERT INTO t_oper VALUES (21583, 21573, 8);
GO

CREATE PROCEDURE SELECT_DICT_PROV @nMode int, @nLink int, @cCode varchar(30) = NULL, @cSearch nvarchar(255) = '', @cFields nvarchar(4000) = '', @cFrom nvarchar(4000) = '', @cWhere nvarchar(4000) = '', @cInto nvarchar(255) = '' AS
SELECT p.link AS LINK, p.cdebit AS CDEBIT, p.subc_cbk1 AS SUBC_CBK1, p.ccredit AS CCREDIT, p.subc_cbk2 AS SUBC_CBK2, p.sname AS PROV_NAME
FROM s_prov p WHERE p.link IN (SELECT prov FROM t_oper
  WHERE oper = CAST(rtrim(substr(@cWhere, instr(upper(@cWhere), 'OPER=') + 5), ') ') AS int))
ORDER BY p.code
GO

-- Export, import and rebuild of an automaton: P_EXPORT_AUTOMAT answers the 33 tables of the export
-- (the operations whose links are in the #table @cTable, else those of @cDoc, with the functions
-- and conditions under them: object_var with the object's code, their properties with the
-- property's code, their records, the postings of their operations, the documents they are bound
-- to, and the version of the database; the tables of dictionaries that the stand-in does not keep
-- are answered empty); P_IMPORT_AUTOMAT takes them back from the #tables of the script (#object_var
-- ...) under new links, bound to @cDoc (@nReplace 1: the document's operations are deleted first);
-- P_CREATE_AUTOMAT marks the automaton of the document built (NASTR_AUTOMAT_BUILT), GRANT_PERM
-- grants nothing here.
CREATE PROCEDURE P_EXPORT_AUTOMAT @cAutomat varchar(100), @cDoc varchar(100), @cTable varchar(100) AS
CREATE TABLE #automat_ops (link int);
IF @cTable <> '' INSERT INTO #automat_ops SELECT LINK FROM @cTable;
IF @cTable = '' INSERT INTO #automat_ops SELECT ov.link FROM object_var ov JOIN t_obj_var d ON d.object_var = ov.link
  WHERE ov.object = (SELECT link FROM s_objects WHERE code = @cAutomat) AND d.object = (SELECT link FROM s_objects WHERE code = @cDoc);
SELECT link INTO #automat_exp FROM object_var WHERE link IN (WITH RECURSIVE t(n) AS (SELECT link FROM #automat_ops
  UNION SELECT c.link FROM object_var c JOIN t ON c.link_self = t.n) SELECT n FROM t);
SELECT ov.link AS LINK, s.code AS OBJ_CODE, ov.name AS NAME, ov.orders AS ORDERS, ov.link_self AS LINK_SELF, ov.link_state AS LINK_STATE
  FROM object_var ov JOIN s_objects s ON s.link = ov.object WHERE ov.link IN (SELECT link FROM #automat_exp) ORDER BY ov.link;
SELECT v.link_up AS LINK_UP, s.code AS PROP_CODE, v.value AS VALUE FROM object_var_values v JOIN s_objects s ON s.link = v.property
  WHERE v.link_up IN (SELECT link FROM #automat_exp);
SELECT link_up AS LINK_UP, record AS RECORD FROM object_var_records WHERE link_up IN (SELECT link FROM #automat_exp);
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT link AS LINK, prov AS PROV, oper AS OPER FROM t_oper WHERE oper IN (SELECT record FROM object_var_records WHERE link_up IN (SELECT link FROM #automat_exp));
SELECT link AS LINK, code AS CODE, sname AS SNAME FROM s_prov WHERE link IN (SELECT prov FROM t_oper WHERE oper IN (SELECT record FROM object_var_records WHERE link_up IN (SELECT link FROM #automat_exp)));
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT d.object_var AS OBJECT_VAR, s.code AS OBJ_CODE FROM t_obj_var d JOIN s_objects s ON s.link = d.object WHERE d.object_var IN (SELECT link FROM #automat_exp);
SELECT 0 AS LINK WHERE 0 = 1;
SELECT 0 AS LINK WHERE 0 = 1;
SELECT version AS VERSION FROM db_version
GO

CREATE PROCEDURE P_IMPORT_AUTOMAT @cAutomat varchar(100), @cDoc varchar(100), @nReplace int = 0 AS
SELECT link INTO #automat_old FROM object_var WHERE @nReplace = 1 AND link IN (WITH RECURSIVE t(n) AS (SELECT ov.link FROM object_var ov
  JOIN t_obj_var d ON d.object_var = ov.link WHERE ov.object = (SELECT link FROM s_objects WHERE code = @cAutomat) AND d.object = (SELECT link FROM s_objects WHERE code = @cDoc)
  UNION SELECT c.link FROM object_var c JOIN t ON c.link_self = t.n) SELECT n FROM t);
DELETE FROM object_var_values WHERE link_up IN (SELECT link FROM #automat_old);
DELETE FROM object_var_records WHERE link_up IN (SELECT link FROM #automat_old);
DELETE FROM t_obj_var WHERE object_var IN (SELECT link FROM #automat_old);
DELETE FROM object_var WHERE link IN (SELECT link FROM #automat_old);
DECLARE @nShift int = (SELECT max(link) FROM object_var);
INSERT INTO object_var (link, object, name, orders, users, link_self, link_state, code)
SELECT LINK + @nShift, (SELECT link FROM s_objects WHERE code = OBJ_CODE), NAME, ORDERS, 0, LINK_SELF + @nShift,
  CASE WHEN LINK_STATE IN (SELECT LINK FROM #object_var) THEN LINK_STATE + @nShift ELSE LINK_STATE END, '' FROM #object_var;
INSERT INTO object_var_values (link_up, property, value, users)
SELECT LINK_UP + @nShift, (SELECT link FROM s_objects WHERE code = PROP_CODE), VALUE, 0 FROM #object_var_values;
INSERT INTO object_var_records (link_up, record) SELECT LINK_UP + @nShift, RECORD FROM #object_var_records;
INSERT INTO t_obj_var (object, object_var) SELECT DISTINCT (SELECT link FROM s_objects WHERE code = @cDoc), OBJECT_VAR + @nShift FROM #t_obj_var
GO

CREATE PROCEDURE P_CREATE_AUTOMAT @cAutomat varchar(100), @cDoc varchar(100) AS
EXEC set_val @cDoc, 'NASTR_AUTOMAT_BUILT', -1, @cAutomat
GO

CREATE PROCEDURE GRANT_PERM @cMode varchar(10) AS
RETURN 0
GO

-- sign-in: the documents behind the figures of pda.ControlPanel's links (20.11.2025,
-- 12.01 and 13.01.2026, account 7, the panel's parts and rows; each link's documents add up to its
-- figure), the report variants of its groups 101 and 102, a navigator node of a document list for
-- ProxyNavigator, and a login whose control panel is of type 1 (director/director).
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 1, 1, '101', '2026-01-13 00:00:00', 100000000, 'ИФНС № 1', '40101810000000000001', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 1, 1, '102', '2026-01-13 00:00:00', 50000000, 'ИФНС № 2', '40101810000000000002', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 1, 2, '103', '2026-01-13 00:00:00', 50000000, 'Комитет имущества', '40101810000000000003', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 1, 3, '104', '2026-01-13 00:00:00', 200000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 1, 3, '105', '2026-01-13 00:00:00', 50000000, 'Финансовое управление', '40201810000000000001', 'Управление культуры', '40204810000000000002', 1);
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 1, 3, '106', '2026-01-13 00:00:00', 7000000, 'Финансовое управление', '40201810000000000001', 'Управление культуры', '40204810000000000002', 0);
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 3, 2, '107', '2026-01-13 00:00:00', 200000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260113', 7, 0, 3, 3, '108', '2026-01-13 00:00:00', 250000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260112', 7, 0, 1, 1, '91', '2026-01-12 00:00:00', 200000000, 'ИФНС № 1', '40101810000000000001', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260112', 7, 0, 1, 3, '92', '2026-01-12 00:00:00', 150000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260112', 7, 0, 1, 2, '26101', '2026-01-12 00:00:00', 50000000, 'Комитет имущества', '40101810000000000003', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260112', 7, 0, 3, 2, '26102', '2026-01-12 00:00:00', 200000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20260112', 7, 0, 3, 2, '26103', '2026-01-12 00:00:00', 50000000, 'Финансовое управление', '40201810000000000001', 'Управление культуры', '40204810000000000002', 1);
INSERT INTO d0512884_docs VALUES ('20260112', 7, 0, 3, 3, '26104', '2026-01-12 00:00:00', 150000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20251120', 7, 0, 1, 1, '26105', '2025-11-20 00:00:00', 60000000, 'ИФНС № 1', '40101810000000000001', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20251120', 7, 0, 1, 1, '26106', '2025-11-20 00:00:00', 40000000, 'ИФНС № 1', '40101810000000000001', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20251120', 7, 0, 1, 2, '26107', '2025-11-20 00:00:00', 40000000, 'Комитет имущества', '40101810000000000003', 'Финансовое управление', '40201810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20251120', 7, 0, 1, 3, '26108', '2025-11-20 00:00:00', 90000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20251120', 7, 0, 3, 2, '26109', '2025-11-20 00:00:00', 140000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0512884_docs VALUES ('20251120', 7, 0, 3, 3, '26110', '2025-11-20 00:00:00', 90000000, 'Финансовое управление', '40201810000000000001', 'Управление образования', '40204810000000000001', 1);
INSERT INTO gate (link, name, object, object_var) VALUES (17001, 'Доходы за день', NULL, 1111);
INSERT INTO gate (link, name, object, object_var) VALUES (17002, 'Остатки на счетах бюджета', NULL, 1120);
INSERT INTO gate (link, name, object, object_var) VALUES (17003, 'Ежедневные показатели бюджета', 'DOCUMENTS_0531775', NULL);
INSERT INTO t_gate VALUES (101, 17001);
INSERT INTO t_gate VALUES (102, 17002);
INSERT INTO stub_logins VALUES ('director', 'director');
INSERT INTO sysusers VALUES (17001, 0, 'director');
INSERT INTO web_user_info VALUES (17001, 0, 1);
GO

-- Panel type 1: the budget's days among the documents (rem1: object, date as yyyymmdd, which the
-- query compares with such text; pda.Diagram puts the links of the period into SYS_LINK, and LIST
-- answers those under @RID; the links are those of d0531775), and the documents behind its figures
-- (D0531775_SELECT_DOCS, as D0512884_SELECT_DOCS for type 0).
ALTER TABLE rem1 ADD COLUMN object int NULL;
ALTER TABLE rem1 ADD COLUMN date varchar(8) NULL;
INSERT INTO rem1 (link, corr, object, date) VALUES (11, NULL, 9182, '20260112');
INSERT INTO rem1 (link, corr, object, date) VALUES (12, NULL, 9182, '20260113');
CREATE TABLE d0531775_docs (ddate varchar(8) NOT NULL, baccount int NOT NULL, bcorr int NOT NULL, part int NOT NULL, row int NOT NULL, NUMBER varchar(20), DATE datetime, SUM_CALC money NOT NULL, CORR_SNAME nvarchar(255), CACCOUNT varchar(30), CORR3_SNAME nvarchar(255), CACCOUNT3 varchar(30), "exec" int NOT NULL);
INSERT INTO d0531775_docs VALUES ('20260113', 7, 0, 1, 1, '201', '2026-01-13 00:00:00', 200000000, 'УФК по области', '40101810000000000010', 'Бюджет района', '40204810000000000010', 1);
INSERT INTO d0531775_docs VALUES ('20260113', 7, 0, 1, 1, '202', '2026-01-13 00:00:00', 50000000, 'Министерство финансов области', '40101810000000000011', 'Бюджет района', '40204810000000000010', 1);
INSERT INTO d0531775_docs VALUES ('20260113', 7, 0, 1, 3, '203', '2026-01-13 00:00:00', 350000000, 'Бюджет района', '40204810000000000010', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0531775_docs VALUES ('20260112', 7, 0, 1, 1, '26111', '2026-01-12 00:00:00', 300000000, 'УФК по области', '40101810000000000010', 'Бюджет района', '40204810000000000010', 1);
INSERT INTO d0531775_docs VALUES ('20260112', 7, 0, 1, 2, '26112', '2026-01-12 00:00:00', 100000000, 'Министерство финансов области', '40101810000000000011', 'Бюджет района', '40204810000000000010', 1);
INSERT INTO d0531775_docs VALUES ('20260112', 7, 0, 1, 3, '26113', '2026-01-12 00:00:00', 200000000, 'Бюджет района', '40204810000000000010', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0531775_docs VALUES ('20260112', 7, 0, 1, 4, '26114', '2026-01-12 00:00:00', 50000000, 'Бюджет района', '40204810000000000010', 'Управление культуры', '40204810000000000002', 1);
INSERT INTO d0531775_docs VALUES ('20260112', 7, 0, 2, 1, '26115', '2026-01-12 00:00:00', 400000000, 'Министерство финансов области', '40101810000000000011', 'Бюджет района', '40204810000000000010', 1);
INSERT INTO d0531775_docs VALUES ('20260112', 7, 0, 2, 2, '26116', '2026-01-12 00:00:00', 2100000000, 'Бюджет района', '40204810000000000010', 'Управление образования', '40204810000000000001', 1);
INSERT INTO d0531775_docs VALUES ('20260113', 7, 0, 1, 2, '26117', '2026-01-13 00:00:00', 100000000, 'Министерство финансов области', '40101810000000000011', 'Бюджет района', '40204810000000000010', 1);
INSERT INTO d0531775_docs VALUES ('20260113', 7, 0, 1, 4, '26118', '2026-01-13 00:00:00', 75000000, 'Бюджет района', '40204810000000000010', 'Управление культуры', '40204810000000000002', 1);
INSERT INTO d0531775_docs VALUES ('20260113', 7, 0, 2, 1, '26119', '2026-01-13 00:00:00', 400000000, 'Министерство финансов области', '40101810000000000011', 'Бюджет района', '40204810000000000010', 1);
INSERT INTO d0531775_docs VALUES ('20260113', 7, 0, 2, 2, '26120', '2026-01-13 00:00:00', 2000000000, 'Бюджет района', '40204810000000000010', 'Управление образования', '40204810000000000001', 1);
GO

CREATE PROCEDURE D0531775_SELECT_DOCS @dDate varchar(8), @nBaccount int, @nBCorr int, @nPart int, @nRow int, @nLink int = 0 AS
SELECT NUMBER, DATE, SUM_CALC, CORR_SNAME, CACCOUNT, CORR3_SNAME, CACCOUNT3, "exec" FROM d0531775_docs
WHERE ddate = @dDate AND baccount = @nBaccount AND bcorr = @nBCorr AND part = @nPart AND row = @nRow ORDER BY NUMBER
GO

-- The state of the logins' passwords (admin_check_pwl: locked, the day the
-- password expires; the logins locked/locked and expired/expired are refused at sign-in), the
-- toolbar rights by object and login (WEB_GET_TOOLBAR: saving a news item is right 2, which
-- director lacks) and the logins' signing keys (getUserKeyId).
CREATE TABLE pwl_state (login nvarchar(128) PRIMARY KEY COLLATE NOCASE, locked int NOT NULL, expires datetime NULL);
INSERT INTO pwl_state VALUES ('budget', 0, NULL);
INSERT INTO pwl_state VALUES ('locked', 1, NULL);
INSERT INTO pwl_state VALUES ('expired', 0, '2020-01-01 00:00:00');
INSERT INTO stub_logins VALUES ('locked', 'locked');
INSERT INTO stub_logins VALUES ('expired', 'expired');
INSERT INTO sysusers VALUES (17002, 0, 'locked');
INSERT INTO sysusers VALUES (17003, 0, 'expired');
INSERT INTO web_user_info VALUES (17002, 0, 0);
INSERT INTO web_user_info VALUES (17003, 0, 0);
CREATE TABLE web_toolbar_access (obj_code varchar(100) NOT NULL, user_name nvarchar(128) NOT NULL, access_mask int NOT NULL);
INSERT INTO web_toolbar_access VALUES ('BLOCK_NEWS', '', 3);
INSERT INTO web_toolbar_access VALUES ('BLOCK_NEWS', 'director', 1);
INSERT INTO web_toolbar_access VALUES ('ACC_STATE_MOVE', '', 1);
CREATE TABLE user_keys (user_name nvarchar(128) PRIMARY KEY, key_id varchar(64) NOT NULL);
INSERT INTO user_keys VALUES ('budget', 'KEY-17001-BUDGET');
GO

-- The reference editor's other setting types (UserSettingsRefEdit, pt=REFER_02 and pt=LIMIT).
-- REFER_02: the statuses of documents (NASTR_DOC_STATUSES, dictionary DICTIONARY_DOC_STATUS), the
-- notes (s_note) of the system's status objects SYS_STAT_* and of the dictionary, which
-- dbo.obj_id_m finds by a list of codes; get_tfd answers the records kept for a property of an
-- object (obj_prop_records, as Get_Val_Rec_User; user 0 - the signed-in user), which the editor
-- inserts into #bbb; the user's choice is saved by SET_TFD. LIMIT: the user's selection (otbor) of
-- the records of a dictionary (DICTIONARY_ACCOUNT, its records in list_documents): G_OTBOR_SHOW
-- lists them with the chosen ones checked, G_OTBOR_SET takes the links off (#TMP_DEL_LINKS) and
-- adds them (#TMP_INS_LINKS).
INSERT INTO s_objects (link, code, name) VALUES (26701, 'SYS_STAT_ORDERS', 'Статусы распоряжений');
INSERT INTO s_objects (link, code, name) VALUES (26702, 'SYS_STAT_EODEVENTS', 'Статусы событий обмена');
INSERT INTO s_objects (link, code, name) VALUES (26703, 'SYS_STAT_EODDOCSTATUS', 'Статусы документов обмена');
INSERT INTO s_objects (link, code, name) VALUES (26704, 'DICTIONARY_DOC_STATUS', 'Статусы документов');
INSERT INTO s_objects (link, code, name) VALUES (26705, 'NASTR_DOC_STATUSES', 'Статусы документов в списках');
INSERT INTO s_objects (link, code, name) VALUES (26706, 'DICTIONARY_ACCOUNT', 'Счета');
INSERT INTO s_note VALUES (26711, 26701, 'Исполнено', 'DONE');
INSERT INTO s_note VALUES (26712, 26702, 'Выгружено', 'EXPORTED');
INSERT INTO s_note VALUES (26713, 26703, 'Принято', 'ACCEPTED');
INSERT INTO s_note VALUES (26714, 26704, 'Отклонено', 'REJECTED');
INSERT INTO obj_prop_values VALUES ('DICTIONARY_DOC_STATUS', 'CLOSE_CODE', -1, 'NOTE');
INSERT INTO obj_prop_values VALUES ('DICTIONARY_ACCOUNT', 'CLOSE_CODE', -1, 'LINK');
INSERT INTO obj_props VALUES ('NASTR_DOC_STATUSES', 'USED_VALUES_02', 'Статусы документов в списках', 'refer_02', 26704, 1);
INSERT INTO obj_props VALUES ('DICTIONARY_ACCOUNT', 'LIMIT_VALUES', 'Отбор счетов', 'limit', NULL, 1);
INSERT INTO object_fields VALUES ('DICTIONARY_DOC_STATUS', 1, 'CHECKED', 'Выбор', 1);
INSERT INTO object_fields VALUES ('DICTIONARY_DOC_STATUS', 2, 'CNOTE', 'Статус', 1);
INSERT INTO object_fields VALUES ('DICTIONARY_DOC_STATUS', 3, 'CODE', 'Код', 1);
INSERT INTO object_fields VALUES ('DICTIONARY_ACCOUNT', 1, 'CHECKED', 'Выбор', 1);
INSERT INTO object_fields VALUES ('DICTIONARY_ACCOUNT', 2, 'NAME', 'Счёт', 1);
INSERT INTO obj_prop_records (obj_code, prop_code, uid, record) VALUES ('NASTR_DOC_STATUSES', 'USED_VALUES_02', 5, 26713);
INSERT INTO list_documents VALUES ('DICTIONARY_ACCOUNT', 26721, '40204810000000000001 Счёт бюджета района');
INSERT INTO list_documents VALUES ('DICTIONARY_ACCOUNT', 26722, '40204810000000000002 Счёт бюджета поселения');
INSERT INTO list_documents VALUES ('DICTIONARY_ACCOUNT', 26723, '40101810000000000003 Счёт доходов');
CREATE TABLE g_otbor (uid int NOT NULL, obj_code varchar(128) NOT NULL, link int NOT NULL);
INSERT INTO g_otbor VALUES (5, 'DICTIONARY_ACCOUNT', 26722);
GO

CREATE FUNCTION obj_id_m (@cCodes varchar(4000)) AS
SELECT link FROM s_objects WHERE instr(',' || replace(@cCodes, ' ', '') || ',', ',' || code || ',') > 0
GO

CREATE PROCEDURE get_tfd @cObjCode varchar(128), @cPropCode varchar(128), @cWhere varchar(4000) = '', @cOwner varchar(128) = 'sys', @nUser int = 0 AS
SELECT record FROM obj_prop_records WHERE obj_code = @cObjCode AND prop_code = @cPropCode
  AND uid IN (CASE WHEN ifnull(@nUser, 0) = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE @nUser END, -1)
GO

CREATE PROCEDURE G_OTBOR_SHOW @nUser int, @cObjCode varchar(128) AS
SELECT d.link AS LINK, d.name AS NAME, CASE WHEN EXISTS (SELECT 1 FROM g_otbor o WHERE o.uid = @nUser AND o.link = d.link) THEN 1 ELSE 0 END AS CHECKED
FROM list_documents d WHERE d.obj_code = @cObjCode ORDER BY d.link
GO

CREATE PROCEDURE G_OTBOR_SET @nUser int, @cObjCode varchar(128) AS
DELETE FROM g_otbor WHERE uid = @nUser AND link IN (SELECT LINK FROM #TMP_DEL_LINKS);
INSERT INTO g_otbor (uid, obj_code, link) SELECT @nUser, @cObjCode, LINK FROM #TMP_INS_LINKS WHERE LINK IS NOT NULL
GO
