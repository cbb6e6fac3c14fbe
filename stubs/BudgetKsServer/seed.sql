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

-- FormAdditionRekv (issue 7): the extra attributes (дополнительные реквизиты) that documents may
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

-- FormDocRelation (issue 7): the document objects that dbo.obj_id looks up. obj_id reads s_objects
-- (issue 9's table) in this stand-in, and print_objects where the seed gives obj_id as a function
-- over it (issue 11): the rows go into both, each made here if no block before made it.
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

-- FormEdit (issue 7): the edit form of a document, here the news item of BLOCK_NEWS (EDIT as in the
-- block of FormInfoPortalDetailNew, and taking the @cMode that DocumentAdapter sends), with the schema procedures as in the block of A_FormECPinfo
-- (issue 8): tables made only where no block before made them, the procedures the same text.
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

CREATE PROCEDURE EDIT @ObjCode varchar(254), @Link int, @RID varchar(50) = NULL, @cMode varchar(100) = NULL AS
SELECT LINK, FULLMSG FROM block_news WHERE @ObjCode = 'BLOCK_NEWS' AND LINK = @Link
GO

CREATE PROCEDURE WEB_GET_DOC_FIELD_COLUMNS @obj_code varchar(200), @prop_list varchar(2000) = NULL, @cClass varchar(100) = NULL, @cWhere varchar(2000) = NULL AS
SELECT CLASS_NAME, OBJ_CODE, FIELD_ALIAS, FIELD_KEY, FIELD_DATA, TITLE, ASPTYPE, VISIBLE FROM web_doc_fields WHERE doc_code = @obj_code
GO

-- The settings answer, second, the aliases of the object's tables (ObjectAliases): one row a table.
CREATE TABLE web_doc_aliases (obj_code varchar(100) NOT NULL, calias varchar(100) NOT NULL, orders int NOT NULL, nosynk int, key_field varchar(100), tab_name varchar(100), link_table varchar(100));
INSERT INTO web_doc_aliases VALUES ('BLOCK_NEWS', 'NEWS', 1, 0, 'LINK', 'block_news', NULL);
GO

CREATE PROCEDURE WEB_GET_DOC_SETTINGS @cObjCode varchar(200) AS
SELECT prop_code, value FROM web_doc_settings WHERE obj_code = @cObjCode;
SELECT calias, orders, nosynk, key_field, tab_name, link_table FROM web_doc_aliases WHERE obj_code = @cObjCode ORDER BY orders
GO

-- The toolbar of the form (as in the block of GetListPages, issue 8).
CREATE TABLE IF NOT EXISTS web_toolbar_buttons (obj_code varchar(100) NOT NULL, ord int NOT NULL, code varchar(100) NOT NULL, parent_code varchar(100),
  name nvarchar(200) NOT NULL, image varchar(100), plugin varchar(200), style varchar(50), access int, gate_code varchar(100));
INSERT INTO web_toolbar_buttons VALUES ('BLOCK_NEWS', 1, 'button_save', '', 'Сохранить', 'save', 'SaveDocument()', 'Button', 2, '');
INSERT INTO web_toolbar_buttons VALUES ('BLOCK_NEWS', 2, 'button_close', '', 'Закрыть', 'close', 'CloseDocument()', 'Button', 0, '');
GO

CREATE PROCEDURE WEB_GET_TOOLBAR @cObjCode varchar(100), @nVisible int = NULL, @nVarLink int = NULL AS
SELECT code, parent_code, name, image, plugin, style, access, gate_code FROM web_toolbar_buttons WHERE obj_code = @cObjCode ORDER BY ord;
SELECT 65535 AS access_mask
GO

-- FormEdit (issue 7): the user's settings that the form's dates read (get_val_1 and its table as in
-- the block of Go.aspx, issue 8; the table made only where no block before made it).
CREATE TABLE IF NOT EXISTS obj_prop_values (obj varchar(100) NOT NULL, prop varchar(100) NOT NULL, user_id int NOT NULL,
  value nvarchar(4000) NULL, PRIMARY KEY (obj, prop, user_id));
GO

CREATE PROCEDURE get_val_1 @obj varchar(100), @prop varchar(100), @userId int = 0 AS
SELECT value FROM obj_prop_values WHERE obj = @obj COLLATE NOCASE AND prop = @prop COLLATE NOCASE
  AND user_id IN (ifnull(@userId, 0), -1)
ORDER BY user_id DESC LIMIT 1
GO

-- FormEdit (issue 7), mode copytodraft: the draft object of a document's table (WEB_GET_DRAFT_CODE).
CREATE TABLE web_draft_codes (obj_code varchar(100) NOT NULL, draft_code varchar(100) NOT NULL);
INSERT INTO web_draft_codes VALUES ('BLOCK_NEWS', 'BLOCK_NEWS_DRAFT');
GO

CREATE PROCEDURE WEB_GET_DRAFT_CODE @cObjCode varchar(100) AS
SELECT draft_code FROM web_draft_codes WHERE obj_code = @cObjCode
GO

-- FormDocRelationSysJournal (issue 7): the system journal of a document. Its records come from the
-- method that the property SELECT_RECORDS_METHOD_SQL of DOCUMENTS_SYS_EVENTS names (dbo.get_val),
-- called "<method> 9, '<link>', Null, <obj_id of the document's code>"; its columns' titles and
-- visibility (VISIBLE & 2) from the schema of DOCUMENTS_SYS_EVENTS. dbo.get_val reads the settings
-- of both blocks that keep them (issue 8's obj_prop_values, issue 11's print_obj_props); the
-- property goes into both, each table made here if no block before made it.
CREATE TABLE IF NOT EXISTS print_obj_props (obj varchar(100) NOT NULL COLLATE NOCASE, prop varchar(100) NOT NULL COLLATE NOCASE, value nvarchar(4000));
INSERT INTO print_obj_props VALUES ('DOCUMENTS_SYS_EVENTS', 'SELECT_RECORDS_METHOD_SQL', 'web_sys_events_records');
INSERT INTO obj_prop_values VALUES ('DOCUMENTS_SYS_EVENTS', 'SELECT_RECORDS_METHOD_SQL', -1, 'web_sys_events_records');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'DATE_EVENT', 'Дата события', 'textbox', '3');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'USER_NAME', 'Пользователь', 'textbox', '3');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'EVENT', 'Событие', 'textbox', '3');
INSERT INTO web_doc_fields VALUES ('DOCUMENTS_SYS_EVENTS', 'TextBox', 'DOCUMENTS_SYS_EVENTS', '1', 'LINK', 'LINK_DOC', 'Документ', 'textbox', '1');
GO

CREATE FUNCTION get_val @cObj varchar(100), @cProp varchar(100), @nUsers int = NULL AS
SELECT value FROM (SELECT obj, prop, user_id, value FROM obj_prop_values UNION ALL SELECT obj, prop, -1 AS user_id, value FROM print_obj_props) v
WHERE v.obj = @cObj COLLATE NOCASE AND v.prop = @cProp COLLATE NOCASE AND v.user_id IN (ifnull(@nUsers, 0), -1)
ORDER BY v.user_id DESC LIMIT 1
GO

CREATE PROCEDURE web_sys_events_records @nMode int, @cLink varchar(20), @cFilter varchar(1000) = NULL, @nObj int = NULL AS
SELECT link_doc AS LINK_DOC, event_date AS DATE_EVENT, user_name AS USER_NAME, event_name AS EVENT FROM doc_events
WHERE link_doc = @cLink AND obj = @nObj ORDER BY event_date
GO

-- FormFailDocument (issue 7): web_temp_collection @nMode=2 rejects the documents whose links the
-- page put into its #temptable, with the reason @cText, and answers the protocol. (The same
-- procedure as the block of ControlSVLBO/A_FormECPinfo, issue 8, keeps its other modes: one body
-- for both when merged.) The empty table of that name stands for the #table the caller did not make.
CREATE TABLE IF NOT EXISTS "#temptable" (link int);
CREATE TABLE doc_fail_reasons (link int NOT NULL, reason nvarchar(1000) NOT NULL);
GO

CREATE PROCEDURE web_temp_collection @nMode int, @cTable varchar(100), @cSqlTable varchar(100) = NULL,
  @cObjCode varchar(100) = NULL, @cTextOut varchar(1000) = NULL OUTPUT, @cText varchar(1000) = NULL AS
INSERT INTO doc_fail_reasons SELECT link, @cText FROM #temptable WHERE @nMode = 2;
SELECT link AS LINK, 'Забракован: ' || @cText AS RESULT FROM #temptable WHERE @nMode = 2 ORDER BY link
GO
