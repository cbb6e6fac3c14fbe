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

-- pda.ControlPanel (issue 8): the navigator's nodes (gate) and their tree (t_gate): the report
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
GO

-- The figures: @nMode 0 the rows of the period (the stand-in does not apply @cWhere_Add, a dynamic
-- where clause), @nMode 1 the row @nLink.
CREATE PROCEDURE D0512884_SELECT @nMode int = 0, @nLink int = 0, @cWhere_Add varchar(2000) = NULL AS
SELECT * FROM d0512884 WHERE @nMode = 0 OR link = @nLink
GO

-- Settings of objects (issue 8, pda.ControlPanel and the UserSettings pages): the value of a
-- property of an object for a user (user_id the uid of sysusers, -1 the common value; a call with
-- user 0 means the signed-in user), read by get_val_1, written by set_val and g_adm_change_property
-- (a NULL value resets it).
CREATE TABLE obj_prop_values (obj varchar(100) NOT NULL, prop varchar(100) NOT NULL, user_id int NOT NULL,
  value nvarchar(4000) NULL, PRIMARY KEY (obj, prop, user_id));
INSERT INTO obj_prop_values VALUES ('NASTR_RASH_DATE', 'DATE_VALUE', -1, '20260113');
INSERT INTO obj_prop_values VALUES ('NASTR_BEGIN_DATE', 'DATE_VALUE', -1, '20260101');
INSERT INTO obj_prop_values VALUES ('NASTR_END_DATE', 'DATE_VALUE', -1, '20261231');
INSERT INTO obj_prop_values VALUES ('NASTR_RASH_CHANGE_DATE', 'BIT_VALUE', -1, '0');
INSERT INTO obj_prop_values VALUES ('NASTR_SHOW_DOC_SPISOK', 'CASE_VALUE', -1,
  '1#Текущий месяц#Неделя#Произвольный период#Без ограничения#Текущий квартал#Текущий год');
INSERT INTO obj_prop_values VALUES ('NASTR_LIST_RECORDS_COUNT', 'INT_VALUE', -1, '500');
INSERT INTO obj_prop_values VALUES ('NASTR_SERVER_REPORT_MODE', 'CASE_VALUE', -1, '2#HTML#Excel');
GO

CREATE PROCEDURE get_val_1 @obj varchar(100), @prop varchar(100), @userId int = 0 AS
SELECT value FROM obj_prop_values WHERE obj = @obj AND prop = @prop
  AND user_id IN (CASE WHEN ifnull(@userId, 0) = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE @userId END, -1)
ORDER BY user_id DESC LIMIT 1
GO

CREATE PROCEDURE set_val @obj varchar(100), @prop varchar(100), @userId int = 0, @value nvarchar(4000) = NULL AS
DECLARE @nUser int = CASE WHEN ifnull(@userId, 0) = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE @userId END;
DELETE FROM obj_prop_values WHERE obj = @obj AND prop = @prop AND user_id = @nUser;
INSERT INTO obj_prop_values SELECT @obj, @prop, @nUser, @value WHERE @value IS NOT NULL
GO

CREATE PROCEDURE g_adm_change_property @obj varchar(100), @prop varchar(100), @value nvarchar(4000) = NULL, @userId int = 0 AS
EXEC set_val @obj, @prop, @userId, @value
GO

-- The functions dbo.get_val(obj, prop, user) and dbo.get_val_rec_user(obj, prop, user): the same
-- value (user NULL = the common value); the stand-in runs a procedure in place of a function.
CREATE PROCEDURE get_val @obj varchar(100), @prop varchar(100), @userId int = NULL AS
SELECT value FROM obj_prop_values WHERE obj = @obj AND prop = @prop
  AND user_id IN (CASE WHEN @userId = 0 THEN (SELECT uid FROM sysusers WHERE name = SUSER_SNAME()) ELSE ifnull(@userId, -1) END, -1)
ORDER BY user_id DESC LIMIT 1
GO

CREATE PROCEDURE get_val_rec_user @obj varchar(100), @prop varchar(100), @userId int = 0 AS
EXEC get_val_1 @obj, @prop, @userId
GO

-- UserSettingsRekvizit (issue 8): the users' own details (full name, post, phone), read by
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

-- pda.ControlPanel1 (issue 8): the daily figures of the budget (document 0531775), one row a date,
-- listed by LIST and read one by one by EDIT (the documents of other objects are not kept here).
CREATE TABLE d0531775 (link int PRIMARY KEY, date datetime NOT NULL, baccount int NOT NULL, bcorr int NOT NULL,
  G_F_IN1 money, G_M_IN1 money, G_INC1 money, G_S_INC1 money, G_EXP1 money, G_S_EXP1 money,
  G_S_LIM1 money, G_O_LIM1 money, G_F_OUT1 money, G_M_OUT1 money);
INSERT INTO d0531775 VALUES (11, '2026-01-12 00:00:00', 7, 0, 2000000000, 1500000000, 300000000, 100000000,
  200000000, 50000000, 400000000, 100000000, 2100000000, 1600000000);
INSERT INTO d0531775 VALUES (12, '2026-01-13 00:00:00', 7, 0, 2100000000, 1600000000, 250000000, 100000000,
  350000000, 75000000, 400000000, 90000000, 2000000000, 1550000000);
GO

CREATE PROCEDURE LIST @cObjCode varchar(100), @cDocCode varchar(100) = NULL AS
SELECT * FROM d0531775 WHERE @cObjCode = 'DOCUMENTS_0531775'
GO

CREATE PROCEDURE EDIT @Link int, @ObjCode varchar(100) AS
SELECT * FROM d0531775 WHERE @ObjCode = 'DOCUMENTS_0531775' AND link = @Link
GO

-- Widgeteauction (issue 8): the auctions widget: the title, then the auctions counted by state.
CREATE TABLE gzw_auction_counts (state nvarchar(100) NOT NULL, cnt int NOT NULL);
INSERT INTO gzw_auction_counts VALUES ('Объявлено', 4);
INSERT INTO gzw_auction_counts VALUES ('Завершено', 9);
GO

CREATE PROCEDURE GZW_GET_AUCTION_COUNT_WIDGET AS
SELECT 'Электронные аукционы' AS TITLE;
SELECT state AS STATE, cnt AS CNT FROM gzw_auction_counts ORDER BY cnt
GO

-- UserSettings (issue 8): the correspondent of the signed-in user (dbo.corr_user_data(), a function).
CREATE TABLE user_corr (login nvarchar(128) PRIMARY KEY COLLATE NOCASE, corr int NOT NULL);
INSERT INTO user_corr VALUES ('budget', 25);
GO

CREATE PROCEDURE corr_user_data AS
SELECT corr AS CORR FROM user_corr WHERE login = SUSER_SNAME()
GO

-- widget_chart3 (issue 8): the widgets of the portal (wi_show): the widget's title, then its points.
CREATE TABLE wi_widgets (code varchar(50) PRIMARY KEY, title nvarchar(250) NOT NULL);
INSERT INTO wi_widgets VALUES ('WI_EXEC', 'Исполнение по месяцам');
CREATE TABLE wi_widget_points (code varchar(50) NOT NULL, ord int NOT NULL, name nvarchar(100) NOT NULL, value money NOT NULL);
INSERT INTO wi_widget_points VALUES ('WI_EXEC', 1, 'Январь', 1250.5);
INSERT INTO wi_widget_points VALUES ('WI_EXEC', 2, 'Февраль', 980);
GO

CREATE PROCEDURE wi_show @Code varchar(50), @Link varchar(50) = NULL AS
SELECT title AS TITLE FROM wi_widgets WHERE code = @Code;
SELECT name AS NAME, value AS VALUE FROM wi_widget_points WHERE code = @Code ORDER BY ord
GO

-- UserSettingsMain (issue 8): the tree of an object's settings (web_get_obj_nastr_tree): the child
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
