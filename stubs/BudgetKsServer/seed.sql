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

-- A table of every answered type, to prove the server.
CREATE TABLE stub_types (
  id INTEGER PRIMARY KEY, i int, b bigint, s smallint, t tinyint, f bit, d decimal(18,2), m money,
  fl float, r real, dt datetime, nv nvarchar(100), v varchar(50), nt ntext, vb varbinary(50), g uniqueidentifier);
INSERT INTO stub_types VALUES (1, 42, 9000000000, 7, 200, 1, 1234.56, 99.9901, 2.5, 1.25,
  '2024-01-15 10:30:00', 'Бюджет', 'budget', 'long text', x'0102FF', '0f8fad5b-d9cb-469f-a165-70867728950e');
INSERT INTO stub_types VALUES (2, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
GO

CREATE TABLE stub_items (id INTEGER PRIMARY KEY, name nvarchar(50) NOT NULL, amount decimal(18,2) NOT NULL, created datetime);
INSERT INTO stub_items (name, amount, created) VALUES ('Salaries', 1500.00, '2024-01-10 00:00:00');
INSERT INTO stub_items (name, amount, created) VALUES ('Rent', 700.50, '2024-01-11 00:00:00');
INSERT INTO stub_items (name, amount, created) VALUES ('Supplies', 120.25, '2024-01-12 00:00:00');
GO

-- Adds an item; @id answers its new id, the return value is the number of items.
CREATE PROCEDURE stub_add_item @name nvarchar(50), @amount decimal(18,2), @id int OUTPUT AS
INSERT INTO stub_items (name, amount, created) VALUES (@name, @amount, getdate())
SET @id = SCOPE_IDENTITY()
RETURN (SELECT count(*) FROM stub_items)
GO

-- Items of at least @min.
CREATE PROCEDURE stub_items_over @min decimal(18,2) = 0 AS
SELECT id, name, amount FROM stub_items WHERE amount >= @min ORDER BY id
GO
