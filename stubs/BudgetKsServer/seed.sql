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

-- FormMapInpayments.2 (SelectOtrasl, issue 7): the branches of the economy that the inpayments
-- chart of FormMapInpayments is drawn for (its "otrasl" parameter: ids joined by ';').
CREATE TABLE IF NOT EXISTS otrasl (id int PRIMARY KEY, name nvarchar(254));
INSERT INTO otrasl VALUES (1, 'Сельское хозяйство');
INSERT INTO otrasl VALUES (2, 'Обрабатывающие производства');
INSERT INTO otrasl VALUES (3, 'Строительство');
GO

-- FormSmartExport (issue 7): export of documents by an exchange protocol (web_eod_export): the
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

-- FormReportGroup (issue 7): the grouping fields of a user's report (object_var_tree: link_up =
-- the grouping's link, record = the field's object_var, checked 1 = grouped by, orders = place).
CREATE TABLE IF NOT EXISTS object_var_tree (link INTEGER PRIMARY KEY, link_up int, record int, name nvarchar(254), checked int, orders int);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (2001, 3001, 'Счёт', 1, 1);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (2001, 3002, 'КБК', 0, 2);
INSERT INTO object_var_tree (link_up, record, name, checked, orders) VALUES (2001, 3003, 'Получатель', 1, 3);
GO
