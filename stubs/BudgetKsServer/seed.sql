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

-- App_Code/WebSigner (issue 12): the links of a service mode and its parameters (dbo.SYS_LINK and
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
CREATE PROCEDURE EXECUTE_SERVICE_MODES @cDocCode varchar(50), @cModeCode varchar(50), @RID varchar(36), @PRID varchar(36) = NULL AS
SELECT t.link AS link, t.text || ifnull((SELECT ' ' || v.[varchar] FROM sys_values v WHERE v.rid = @RID AND v.code = 'ANALIT_CODE'), '') AS text, t.template AS template, t.level AS level
FROM eds_text t JOIN SYS_LINK l ON l.link = t.link AND l.rid = @RID
WHERE t.doc_code = @cDocCode AND @cModeCode = 'EDS_GETTEXT' ORDER BY t.link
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

-- App_Code/WebSigner (issue 12): a document of the images table (SqlTable IMAGES), whose text in
-- EDS_GETTEXT is the path of its file on the file transfer service (stubs/UploadService).
INSERT INTO eds_text VALUES ('DOCUMENTS_IMG', 3, 'budget/scan.txt', 1, 2);
GO
