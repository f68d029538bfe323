-- Schema of the reference database (the tables and columns that the code's SQL uses), run by the
-- native core stand-in when it creates a new reference database. The user database reaches it
-- as "refdb"; the editor queries (ExecuteQueryEditorRefDB) open it directly.

CREATE TABLE ref_components (
	id INTEGER PRIMARY KEY,
	type TEXT,
	title TEXT,
	ref_component TEXT,
	enabled TEXT
);

CREATE TABLE ref_attribs (
	id INTEGER PRIMARY KEY,
	title TEXT,
	value TEXT,
	ref_component_id INTEGER,
	ref_component_title TEXT
);

CREATE TABLE ref_components_sub_components (
	ref_component_id INTEGER,
	sub_component_id INTEGER
);

CREATE TABLE component_groups (
	id INTEGER PRIMARY KEY,
	title TEXT,
	group_type TEXT
);

CREATE TABLE component_groups_ref_components (
	ref_component_id INTEGER,
	component_group_id INTEGER
);

CREATE TABLE configured_models_component_groups (
	configured_model_id INTEGER,
	component_group_id INTEGER
);

CREATE TABLE model_objects (
	id INTEGER PRIMARY KEY,
	model_id INTEGER,
	class TEXT,
	ident TEXT,
	group_type TEXT,
	original_id INTEGER
);

CREATE TABLE object_attributes (
	id INTEGER PRIMARY KEY,
	object_id INTEGER,
	name TEXT,
	value TEXT
);

CREATE TABLE resourcemap (
	name TEXT,
	prefab TEXT,
	resourcetype TEXT
);

CREATE TABLE scenery (
	id INTEGER PRIMARY KEY,
	name TEXT
);

CREATE TABLE options (
	options_id INTEGER,
	name TEXT,
	value TEXT
);

-- Transmitter makes and their channel presets (refdb.rx_map; a profile of a make, "reset to
-- preset" and the per-vehicle defaults copy these rows). The code names Spektrum (its default
-- make), Custom (the custom wizard's base) and Game Controller; the transmitter panels show the
-- eleventh make of the sorted list as their default (index 10), Spektrum, so ten makes sort
-- before it. Every make has the same plain map: receiver channel n on the transmitter's axis n-1,
-- not reversed. Function names per type are the code's channel lists (Transmitter
-- spektrumChannelNames, spektrumChannelPlaneNames); drones fly on the four sticks and cars on
-- throttle and steering (ApplicationManager.UpdateRxmapData keeps only those two mapped).
-- The switch functions (type misc) are added by the code itself (WeldetroInputManager).
INSERT INTO rx_map (channel, value, type, cmap, reverse, emulation)
SELECT f.column1, f.column2, f.column3, f.column1 - 1, 'false', m.column1
FROM (VALUES
	(1, 'Throttle', 'heli'), (2, 'Aileron', 'heli'), (3, 'Elevator', 'heli'), (4, 'Rudder', 'heli'),
	(5, 'Gyro', 'heli'), (6, 'Collective Pitch', 'heli'), (7, 'Aux2', 'heli'), (8, 'Aux3', 'heli'),
	(9, 'Normal', 'heli'), (10, 'IdleUp', 'heli'), (11, 'ThrottleHold', 'heli'),
	(1, 'Throttle', 'plane'), (2, 'Aileron', 'plane'), (3, 'Elevator', 'plane'), (4, 'Rudder', 'plane'),
	(5, 'Gear', 'plane'), (6, 'Flaps', 'plane'), (7, 'Aux2', 'plane'), (8, 'Aux3', 'plane'),
	(9, 'Normal', 'plane'), (10, 'IdleUp', 'plane'), (11, 'ThrottleHold', 'plane'),
	(1, 'Throttle', 'drone'), (2, 'Aileron', 'drone'), (3, 'Elevator', 'drone'), (4, 'Rudder', 'drone'),
	(1, 'Throttle', 'car'), (2, 'Aileron', 'car')) AS f,
	(VALUES ('Airtronics'), ('Custom'), ('FrSky'), ('Futaba'), ('Game Controller'), ('Graupner'),
	('Hitec'), ('JR'), ('Jeti'), ('Multiplex'), ('Spektrum')) AS m;

-- The hangar's shipped model (Resources/data/Model/Heli.json, reference id 50): its configured_models row,
-- under the helicopters' group (217, the parent that My Models lists), with the resource its bundle and
-- prefab are found by, enabled (crud not 0: DatabaseManager.SetupEnabledModels). Picking it copies this row
-- into the user's models.
INSERT INTO configured_models (id, parent_id, lft, rght, name, resource_name, crud) VALUES (50, 217, 1, 2, 'Heli', 'Models/Heli', 1);

-- The hangar's shipped car (Resources/data/Model/Car.json, reference id 60, a nitro car): its configured_models
-- row under a group that My Models lists (220), enabled, with its four wheels, each under the scene node that
-- FourWheeledVehicle finds it by (the core keeps their state under those names), and the resource map row that
-- names its prefab.
INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, resource_name, scenenode, crud) VALUES
	(60, 220, 11, 20, 'Car', NULL, 'Models/Car', NULL, 1),
	(61, 60, 12, 13, 'Wheel Left Front', 'WBwheel', NULL, 'WheelLeftFront', 1),
	(62, 60, 14, 15, 'Wheel Left Rear', 'WBwheel', NULL, 'WheelLeftRear', 1),
	(63, 60, 16, 17, 'Wheel Right Front', 'WBwheel', NULL, 'WheelRightFront', 1),
	(64, 60, 18, 19, 'Wheel Right Rear', 'WBwheel', NULL, 'WheelRightRear', 1);
INSERT INTO resourcemap (name, prefab, resourcetype) VALUES ('Car', 'Car', 'model');

-- The virtual transmitter settings of the hangar's Heli (reference 50), copied with the model when it is
-- picked: the boot scene's reverse switches (on is "1") and its dual rate and expo switches (on is "0"),
-- all off.
INSERT INTO virtual_tx (model_id, param, value) VALUES (50, 'thr_reverse', '0'), (50, 'ail_reverse', '0'),
	(50, 'ele_reverse', '0'), (50, 'rud_reverse', '0'), (50, 'pitch_reverse', '0'), (50, 'dr', '1'), (50, 'expo', '1');
