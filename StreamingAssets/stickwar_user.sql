-- Player data (stickwar_user.db): the saves, each save's upgrade levels, and the data all saves
-- share (diamonds and the eight props) in its one row.
BEGIN TRANSACTION;

CREATE TABLE game_progress (id INTEGER PRIMARY KEY, difficult INTEGER NOT NULL DEFAULT 0,
    time INTEGER NOT NULL DEFAULT 0, upgradePoint INTEGER NOT NULL DEFAULT 0,
    currLevel INTEGER NOT NULL DEFAULT 0, is_unlimited INTEGER NOT NULL DEFAULT 0,
    zombies INTEGER NOT NULL DEFAULT 0);

CREATE TABLE relation_progress_upgrade (id INTEGER PRIMARY KEY AUTOINCREMENT,
    progress_id INTEGER NOT NULL, upgrade_id INTEGER NOT NULL,
    upgrade_level INTEGER NOT NULL DEFAULT 0);

CREATE TABLE global_data (diamond INTEGER NOT NULL DEFAULT 0, totalLevel INTEGER NOT NULL DEFAULT 0,
    prop0 INTEGER NOT NULL DEFAULT 0, prop1 INTEGER NOT NULL DEFAULT 0,
    prop2 INTEGER NOT NULL DEFAULT 0, prop3 INTEGER NOT NULL DEFAULT 0,
    prop4 INTEGER NOT NULL DEFAULT 0, prop5 INTEGER NOT NULL DEFAULT 0,
    prop6 INTEGER NOT NULL DEFAULT 0, prop7 INTEGER NOT NULL DEFAULT 0);
INSERT INTO global_data VALUES (100, 0, 1, 1, 1, 1, 1, 1, 1, 1);

COMMIT;
