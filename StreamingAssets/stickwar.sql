-- Game data (stickwar.db): units, upgrades, training, levels and the data version.
-- Distances are world units (the battlefield is about 86 wide), speeds units a second, rates
-- seconds between attacks; armor cuts a blow to 100/(100+armor), block takes off a flat amount;
-- an upgrade's values are added once per level it has.
BEGIN TRANSACTION;

CREATE TABLE stickwar (GameVersion TEXT NOT NULL);
INSERT INTO stickwar VALUES ('1.0');

-- id is the RoleType. For the wizard sonLimit is how many sons it keeps; for the castle (502) it
-- is the gold earned a second. The miner's damage is the gold it digs a stroke.
CREATE TABLE role_info (
    id INTEGER PRIMARY KEY, hp INTEGER NOT NULL, damage INTEGER NOT NULL, crit REAL NOT NULL,
    rate REAL NOT NULL, armor INTEGER NOT NULL, block INTEGER NOT NULL, speed REAL NOT NULL,
    attackRange INTEGER NOT NULL, chaseRange INTEGER NOT NULL, arriveRange INTEGER NOT NULL,
    sonLimit INTEGER NOT NULL, bagCapacity INTEGER NOT NULL, role_desc TEXT NOT NULL);
INSERT INTO role_info VALUES
    (0,   80,   5, 0,    1.5, 0, 0,  3.0,  2,  6,  2, 0, 20, '矿工：挖金矿，把金子背回城下。'),
    (1,   100, 15, 0.05, 1.0, 10, 1, 3.5,  2,  6,  6, 0, 0,  '剑士：便宜的近战步兵，冲在最前。'),
    (2,   70,  12, 0.05, 1.8, 0, 0,  3.0, 14, 24, 20, 0, 0,  '弓箭手：在远处放箭，能射中风筝。'),
    (3,   220, 25, 0.05, 1.3, 30, 3, 2.8,  2,  6,  6, 0, 0,  '长矛兵：重甲近战，能格挡攻击。'),
    (4,   80,  0,  0,    4.0, 5, 0,  2.5, 10, 18, 14, 1, 0,  '巫师：站在后方，召唤小法师作战。'),
    (5,   600, 40, 0,    2.5, 40, 2, 2.0,  2,  6,  6, 0, 0,  '巨人：血厚，重击震晕周围的敌人。'),
    (6,   90,  14, 0.05, 2.0, 0, 0,  3.5, 10, 20, 16, 0, 0,  '风筝：在空中放箭，剑士和长矛兵打不到它。'),
    (500, 40,   8, 0,    1.0, 0, 0,  3.5,  2,  6,  6, 0, 0,  '小法师：巫师召唤的近战随从。'),
    (501, 300, 15, 0.05, 1.5, 20, 1, 2.5, 18, 28, 26, 0, 0,  '箭塔：守在城前的弓箭手。'),
    (502, 1200, 0, 0,    0,   20, 0, 0,    0,  0,  0, 3, 0,  '城堡：被摧毁就输了，每秒产出金币。');

-- Fifteen upgrades over the nine upgradable roles, each raised to level 3 at most. A negative
-- rate shortens the time between attacks. limit raises the wizard's sons (52) and the castle's
-- gold a second (90).
CREATE TABLE upgrade_info (
    id INTEGER PRIMARY KEY, role_type INTEGER NOT NULL, hp INTEGER NOT NULL, damage INTEGER NOT NULL,
    crit REAL NOT NULL, rate REAL NOT NULL, armor INTEGER NOT NULL, block INTEGER NOT NULL,
    speed REAL NOT NULL, `limit` INTEGER NOT NULL, bagCapacity INTEGER NOT NULL,
    `desc` TEXT NOT NULL, name TEXT NOT NULL);
INSERT INTO upgrade_info VALUES
    (10, 0,   0,   2,  0,     0,   0, 0, 0,   0, 0,  '每一镐多挖2金', '锋利矿镐'),
    (11, 0,   20,  0,  0,     0,   0, 0, 0.3, 0, 10, '背包+10金\n移速+0.3', '大号矿袋'),
    (20, 1,   20,  0,  0,     0,   5, 0, 0,   0, 0,  '生命+20\n护甲+5', '铁甲'),
    (21, 1,   0,   5,  0.05,  0,   0, 0, 0,   0, 0,  '攻击+5\n暴击+5%', '利剑'),
    (30, 2,   0,   4,  0,     0,   0, 0, 0,   0, 0,  '攻击+4', '破甲箭'),
    (31, 2,   0,   0,  0,    -0.2, 0, 0, 0,   0, 0,  '攻击间隔-0.2秒', '速射'),
    (40, 3,   40,  0,  0,     0,  10, 1, 0,   0, 0,  '生命+40\n护甲+10 格挡+1', '重盾'),
    (41, 3,   0,   8,  0,     0,   0, 0, 0,   0, 0,  '攻击+8', '长矛'),
    (50, 4,   20,  0,  0,     0,   5, 0, 0,   0, 0,  '生命+20\n护甲+5', '法袍'),
    (51, 4,   0,   0,  0,    -0.5, 0, 0, 0,   0, 0,  '召唤间隔-0.5秒', '快速召唤'),
    (52, 4,   0,   0,  0,     0,   0, 0, 0,   1, 0,  '小法师上限+1', '召唤术'),
    (60, 5,   150, 10, 0,     0,   0, 0, 0,   0, 0,  '生命+150\n攻击+10', '巨人之力'),
    (70, 6,   0,   4,  0,     0,   0, 0, 0.5, 0, 0,  '攻击+4\n移速+0.5', '轻翼'),
    (80, 501, 50,  5,  0,     0,   0, 0, 0,   0, 0,  '生命+50\n攻击+5', '箭塔加固'),
    (90, 502, 300, 0,  0,     0,  10, 0, 0,   1, 0,  '城堡生命+300 护甲+10\n每秒金币+1', '城堡扩建');

-- The seven trainable roles: seconds in the training queue and the gold price.
CREATE TABLE train_info (role_type INTEGER PRIMARY KEY, time REAL NOT NULL, price INTEGER NOT NULL);
INSERT INTO train_info VALUES (0, 3, 100), (1, 2, 125), (2, 3, 200), (3, 4, 300), (4, 5, 400),
    (5, 6, 600), (6, 4, 350);

-- The campaign's ten levels (map index 0..9); id is the level id in game_level_configure.xml,
-- gold_left/gold_right the gold each side starts with.
CREATE TABLE conf_game_level (id INTEGER PRIMARY KEY, level INTEGER NOT NULL,
    is_endless INTEGER NOT NULL, gold_left INTEGER NOT NULL, gold_right INTEGER NOT NULL);
INSERT INTO conf_game_level VALUES (101, 0, 0, 400, 200), (102, 1, 0, 400, 300),
    (103, 2, 0, 450, 0), (104, 3, 0, 450, 400), (105, 4, 0, 500, 500), (106, 5, 0, 500, 0),
    (107, 6, 0, 550, 600), (108, 7, 0, 550, 700), (109, 8, 0, 600, 0), (110, 9, 0, 600, 900);

COMMIT;
