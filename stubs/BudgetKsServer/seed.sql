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

-- ControlSVLBO.aspx (issue 8): the control of budget obligations over the links the page puts
-- into its #table (@nMode 7).
CREATE TABLE svlbo_control (link int PRIMARY KEY, account varchar(20) NOT NULL, result nvarchar(200) NOT NULL);
INSERT INTO svlbo_control VALUES (1, '03100643000', 'Лимиты не превышены');
GO

CREATE PROCEDURE web_temp_collection @nMode int, @cTable varchar(100) AS
SELECT c.account AS ACCOUNT, c.result AS RESULT FROM svlbo_control c JOIN #iia_temp_link_table t ON t.link = c.link WHERE @nMode = 7
GO
