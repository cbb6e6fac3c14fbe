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

-- Settings of objects (issue 9: UserSqlDates on pda.AccState, pda.ReportsList and report.aspx):
-- get_val_1 answers the user's own value of a property, else the common one (users 0).
CREATE TABLE obj_prop_value (obj_code varchar(64) NOT NULL, prop_code varchar(64) NOT NULL, users int NOT NULL, value nvarchar(255));
INSERT INTO obj_prop_value VALUES ('NASTR_RASH_DATE', 'DATE_VALUE', 0, '20261201');
INSERT INTO obj_prop_value VALUES ('NASTR_BEGIN_DATE', 'DATE_VALUE', 0, '20260101');
INSERT INTO obj_prop_value VALUES ('NASTR_END_DATE', 'DATE_VALUE', 0, '20261231');
INSERT INTO obj_prop_value VALUES ('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', 0, '0');
GO

CREATE PROCEDURE get_val_1 @obj varchar(64), @prop varchar(64), @userId int = NULL AS
SELECT value FROM obj_prop_value WHERE obj_code = @obj AND prop_code = @prop AND users IN (ifnull(@userId, 0), 0)
ORDER BY users DESC LIMIT 1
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

-- report.aspx (issue 9): objects of the system (s_objects, read also by dbo.obj_id, which the
-- stand-in rewrites to a lookup here), the report objects and user filters (object_var), their
-- property values (object_var_values) and records (object_var_records); report 1001 is a
-- query report (SQUERY_) without settings or filters.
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

-- FormSelectedReports (fSvodReports, issue 9): the names of the objects, and the sums a summary
-- report of a document class adds up (get_sumnumstr: '' = the report is not supported).
ALTER TABLE s_objects ADD COLUMN name nvarchar(255);
INSERT INTO s_objects (link, code, name) VALUES (20, 'DOCUMENTS_0512884', 'Сводный отчёт о поступлениях');
CREATE TABLE svod_sumnumstr (object int NOT NULL, sumnumstr varchar(255) NOT NULL);
GO

CREATE PROCEDURE get_sumnumstr @cObject varchar(20) AS
SELECT ifnull((SELECT sumnumstr FROM svod_sumnumstr WHERE object = @cObject), '')
GO
