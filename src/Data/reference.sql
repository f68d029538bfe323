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
	(1, 'Throttle', 'plane'), (2, 'Aileron', 'plane'), (3, 'Elevator', 'plane'), (4, 'Rudder', 'plane'),
	(5, 'Gear', 'plane'), (6, 'Flaps', 'plane'), (7, 'Aux2', 'plane'), (8, 'Aux3', 'plane'),
	(9, 'Normal', 'plane'), (10, 'IdleUp', 'plane'), (11, 'ThrottleHold', 'plane'),
	(1, 'Throttle', 'drone'), (2, 'Aileron', 'drone'), (3, 'Elevator', 'drone'), (4, 'Rudder', 'drone'),
	(1, 'Throttle', 'car'), (2, 'Aileron', 'car')) AS f,
	(VALUES ('Airtronics'), ('Custom'), ('FrSky'), ('Futaba'), ('Game Controller'), ('Graupner'),
	('Hitec'), ('JR'), ('Jeti'), ('Multiplex'), ('Spektrum')) AS m;
-- A helicopter's switch functions, each make's: the rows that the functions tab reads and writes by name (heli rows,
-- ChannelAssignItem), one per function it lists, unassigned, in the form it saves them (CMapData JSON,
-- ChannelAssignItem.SaveCmap; a plain number would be read as an axis). Normal, IdleUp and ThrottleHold follow the sticks'
-- eight channels, the others take the channels the code numbers them by among the switch functions
-- (WeldetroInputManager.UpdateFunctions).
INSERT INTO rx_map (channel, value, type, cmap, reverse, emulation)
SELECT f.column1, f.column2, 'heli', '{"axis":-1,"button":-1,"minRange":0.0,"maxRange":1.0,"isReversed":false,"isToggleMode":false,"controlData":[]}', 'false', m.emulation
FROM (VALUES (9, 'Normal'), (10, 'IdleUp'), (11, 'ThrottleHold'), (12, 'RPM1'), (13, 'RPM2'), (14, 'RPM3'),
	(19, 'GroundLight'), (20, 'BailOut'), (23, 'DualRates'), (24, 'Weapons')) AS f,
	(SELECT DISTINCT emulation FROM rx_map) AS m;

-- The hangar's shipped model (Resources/data/Model/Heli.json, reference id 3912, the model a first run gives the
-- pilot: DatabaseManager.UpdateDatabaseLevel, SetupWizardDialog): its configured_models row, under the
-- helicopters' group (217, the parent that My Models lists), with the resource its bundle and prefab are found
-- by, enabled (crud not 0: DatabaseManager.SetupEnabledModels), and the resource map row that names its prefab.
-- Picking it copies this row into the user's models.
INSERT INTO configured_models (id, parent_id, lft, rght, name, resource_name, crud) VALUES (3912, 217, 1, 2, 'Heli', 'Models/Heli', 1);
INSERT INTO resourcemap (name, prefab, resourcetype) VALUES ('Heli', 'Heli', 'model');

-- The Heli's parts (the workbench's part list, part swap and part set-up read them): its pinion, a servo, a governor, a
-- flybarless gyro and a weight (its grams as the 'default' the weight panel edits), each a row of the Heli's nested set
-- with its reference part (ref_component_id) and its attribs, and the Heli's own drive attribs (main gear, motor KV on
-- a 11.1 V pack, engine rpm, electric) and its mass in kg (FlEqModelMass, which the component selector shows). A part's
-- class makes it one of the model's components (Model.SetupComponentsFromDB, with the code's spelling 'govenor'); the
-- gyro also holds the value 'flybarctrl' that the flybarless dialogs find its row by. The pinion can be swapped for the
-- two spare pinions: the three share a component group, held by the pinion's slot (below; ComponentChange lists a
-- group's parts by their Image and Label); a swap gives the part its new pinion's reference attribs (ComponentChange),
-- so each pinion's reference attribs hold its class and the sizes the pinion panel lists, and the prefab the part
-- change puts on its node (Resource: a blank Resources prefab, as Model.DefaultComponentChange loads a part that has no
-- bundle).
UPDATE configured_models SET rght = 44 WHERE id = 3912;
INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, scenenode, channel) VALUES
	(3913, 3924, 3, 4, 'Pinion 13T', 'WBpinion', '7001', 'Pinion', NULL),
	(3914, 3925, 7, 10, 'Servo', 'WBservo', '7010', 'Servo', 2),
	(3915, 3926, 13, 14, 'Governor', 'WBgovernor', '7020', 'Governor', NULL),
	(3916, 3927, 17, 18, 'Gyro', 'WBflybarless', '7030', 'Gyro', NULL),
	(3917, 3928, 21, 22, 'Weight', 'WBweight', '7040', 'Weight', NULL);
INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES
	('FlEqMainGearTeeth', '130', '', 3912, 3912, 'true'), ('KV', '500', '', 3912, 3912, 'true'),
	('FlightVoltage', '11.1', '', 3912, 3912, 'true'), ('EngineMaxRPM', '16000', '', 3912, 3912, 'true'),
	('FlEqNitro', 'false', '', 3912, 3912, 'true'), ('FlEqGovMaxHeadRPM', '0', '', 3912, 3912, 'true'),
	('FlEqModelMass', '1.5', '', 3912, 3912, 'true'),
	('Label', '13T', '7001', 3912, 3913, 'true'), ('Image', 'pinion13.png', '7001', 3912, 3913, 'true'),
	('class', 'default', '7001', 3912, 3913, 'true'), ('FlEqPinionGearTeeth', '13', '7001', 3912, 3913, 'true'), ('PinionSizes', '12,--,13,14', '7001', 3912, 3913, 'true'),
	('Label', 'Servo', '7010', 3912, 3914, 'true'), ('class', 'servo', '7010', 3912, 3914, 'true'), ('Image', 'servo.png', '7010', 3912, 3914, 'true'),
	('Voltage', '4.8V', '7010', 3912, 3914, 'true'),
	('Speed 4.8V', '0.1', '7010', 3912, 3914, 'true'), ('Speed 6V', '0.08', '7010', 3912, 3914, 'true'), ('Speed 8V', '--', '7010', 3912, 3914, 'true'),
	('Label', 'Governor', '7020', 3912, 3915, 'true'), ('class', 'govenor', '7020', 3912, 3915, 'true'), ('Image', 'governor.png', '7020', 3912, 3915, 'true'),
	('FlEqGovMode', '1', '7020', 3912, 3915, 'true'), ('FlEqGovReqHeadRPM', '1500', '7020', 3912, 3915, 'true'),
	('Label', 'Gyro', '7030', 3912, 3916, 'true'), ('Image', 'gyro.png', '7030', 3912, 3916, 'true'), ('class', 'gyro', '7030', 3912, 3916, 'true'),
	('controller', 'flybarctrl', '7030', 3912, 3916, 'true'),
	('FlEqVBarAilGain', '0.3', '7030', 3912, 3916, 'true'), ('FlEqVBarDecayTime', '3', '7030', 3912, 3916, 'true'),
	('FlEqGyroHLGain', '0.6', '7030', 3912, 3916, 'true'), ('FlEqGyroServoOffset', '0.4', '7030', 3912, 3916, 'true'),
	('ResponseMode', '2', '7030', 3912, 3916, 'true'), ('VBarSportMode', '100,20', '7030', 3912, 3916, 'true'),
	('VBarExpertMode', '100,30,30,71,0,100,0,50,0,0,0,2,20,50', '7030', 3912, 3916, 'true'),
	('VBarProMode', '100,45', '7030', 3912, 3916, 'true'), ('VBarCustomMode', '100,60', '7030', 3912, 3916, 'true'),
	('Label', 'Weight', '7040', 3912, 3917, 'true'), ('class', 'weight', '7040', 3912, 3917, 'true'), ('default', '40', '7040', 3912, 3917, 'true');
INSERT INTO ref_components (id, type, title, ref_component, enabled) VALUES
	(7001, 'pinion', 'Pinion 13T', 'pinion13', 'true'), (7002, 'pinion', 'Pinion 12T', 'pinion12', 'true'),
	(7003, 'pinion', 'Pinion 14T', 'pinion14', 'true'), (7010, 'servo', 'Servo', 'servo', 'true'),
	(7020, 'governor', 'Governor', 'governor', 'true'), (7030, 'flybarless', 'Gyro', 'gyro', 'true'),
	(7040, 'weight', 'Weight', 'weight', 'true');
INSERT INTO ref_attribs (title, value, ref_component_id) VALUES
	('Label', '13T', 7001), ('Image', 'pinion13.png', 7001), ('FlEqPinionGearTeeth', '13', 7001),
	('Label', '12T', 7002), ('Image', 'pinion12.png', 7002), ('FlEqPinionGearTeeth', '12', 7002),
	('Label', '14T', 7003), ('Image', 'pinion14.png', 7003), ('FlEqPinionGearTeeth', '14', 7003),
	('class', 'default', 7001), ('PinionSizes', '12,--,13,14', 7001), ('class', 'default', 7002), ('PinionSizes', '12,--,13,14', 7002),
	('class', 'default', 7003), ('PinionSizes', '12,--,13,14', 7003),
	('Resource', 'prefabs/Components/Pinion13', 7001), ('Resource', 'prefabs/Components/Pinion12', 7002), ('Resource', 'prefabs/Components/Pinion14', 7003);
INSERT INTO component_groups (id, title, group_type) VALUES (1, 'Pinions', 'pinion');
INSERT INTO component_groups_ref_components (ref_component_id, component_group_id) VALUES (7001, 1), (7002, 1), (7003, 1);
INSERT INTO configured_models_component_groups (configured_model_id, component_group_id) VALUES (3924, 1);
-- The Heli's other parts, each with the attribs that its set-up panel reads and writes (the workbench shows a part's
-- panel by its config type): a battery (emulated or not, 'yes' or 'no'), a motor mount (side and down thrust), a servo
-- horn (its ball position; its row comes right after its servo's in the nested set, where the horn's panel finds the
-- servo; the selector lists no horn, a click on it picks it), main blades (whose panel shows the pitch gauge), a canopy
-- (not a custom one) and a boom (the node that the hue presets colour with the canopy is BoomMesh). The kinds of the
-- blades, canopy and boom go to other players with the model's set-up. Also the rows that the panels only update: the
-- governor's ESC rpm switch speeds (escdata), the gyro's sense switch (FlEqGyroReverse) and its gyro mode
-- (FlEqVBarStabilize, off: Normal).
INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, scenenode) VALUES
	(3918, 3914, 8, 9, 'Servo Horn', 'WBservohorn', '7052', 'ServoHorn'),
	(3919, 3929, 25, 26, 'Battery', 'WBbattery', '7050', 'Battery'),
	(3920, 3930, 29, 30, 'Motor Mount', 'WBMotorMount', '7051', 'MotorMount'),
	(3921, 3931, 33, 34, 'Main Blades', 'WBmainblades', '7053', 'MainBlades'),
	(3922, 3932, 37, 38, 'Canopy', 'WBcanopy', '7054', 'Canopy'),
	(3923, 3933, 41, 42, 'Boom', 'WBboom', '7055', 'BoomMesh');
INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES
	('escdata', '{"mode":0,"rpm1":1500,"rpm2":1500,"rpm3":1500}', '7020', 3912, 3915, 'true'),
	('FlEqGyroReverse', 'false', '7030', 3912, 3916, 'true'), ('FlEqVBarStabilize', 'off', '7030', 3912, 3916, 'true'),
	('class', 'servohorn', '7052', 3912, 3918, 'true'), ('Ball Position', 'Middle', '7052', 3912, 3918, 'true'),
	('Label', 'Battery', '7050', 3912, 3919, 'true'), ('Image', 'battery.png', '7050', 3912, 3919, 'true'),
	('class', 'default', '7050', 3912, 3919, 'true'), ('FlEqEmulateBattery', 'no', '7050', 3912, 3919, 'true'),
	('class', 'default', '7051', 3912, 3920, 'true'), ('FlEqPropSideThrust', '0', '7051', 3912, 3920, 'true'),
	('FlEqPropDownThrust', '0', '7051', 3912, 3920, 'true'),
	('Label', 'Main Blades', '7053', 3912, 3921, 'true'), ('Image', 'mainblades.png', '7053', 3912, 3921, 'true'),
	('class', 'mainblades', '7053', 3912, 3921, 'true'),
	('Label', 'Canopy', '7054', 3912, 3922, 'true'), ('Image', 'canopy.png', '7054', 3912, 3922, 'true'),
	('class', 'default', '7054', 3912, 3922, 'true'), ('customcanopy', 'false', '7054', 3912, 3922, 'true'),
	('Label', 'Boom', '7055', 3912, 3923, 'true'), ('Image', 'boom.png', '7055', 3912, 3923, 'true'),
	('class', 'default', '7055', 3912, 3923, 'true');
INSERT INTO ref_components (id, type, title, ref_component, enabled) VALUES
	(7050, 'battery', 'Battery', 'battery', 'true'), (7051, 'motormount', 'Motor Mount', 'motormount', 'true'),
	(7052, 'servohorn', 'Servo Horn', 'servohorn', 'true'), (7053, 'mainblades', 'Main Blades', 'mainblades', 'true'),
	(7054, 'canopy', 'Canopy', 'canopy', 'true'), (7055, 'boom', 'Boom', 'boom', 'true');
-- Each part of the Heli sits in a slot of its kind (a row of its nested set with no part of its own), and the slot holds
-- the component group of that kind (the servo horn's is held by its servo): a part's Change lists the reference parts of
-- its parent row's groups (ComponentChange), so each lists parts of its own kind. Each of those reference parts holds
-- the attribs the Heli ships its part with (and a Label and Image, by which the Change lists it), which a swap gives
-- the part, and as its Resource the blank Resources prefab that a part change (and its undo) puts on the part's node.
INSERT INTO configured_models (id, parent_id, lft, rght, name) VALUES (3924, 3912, 2, 5, 'Pinions'), (3925, 3912, 6, 11, 'Servos'),
	(3926, 3912, 12, 15, 'Governors'), (3927, 3912, 16, 19, 'Gyros'), (3928, 3912, 20, 23, 'Weights'), (3929, 3912, 24, 27, 'Batteries'),
	(3930, 3912, 28, 31, 'Motor Mounts'), (3931, 3912, 32, 35, 'Main Blades'), (3932, 3912, 36, 39, 'Canopies'), (3933, 3912, 40, 43, 'Booms');
INSERT INTO component_groups (id, title, group_type) VALUES (2, 'Servos', 'servo'), (3, 'Servo Horns', 'servohorn'), (4, 'Governors', 'governor'),
	(5, 'Gyros', 'flybarless'), (6, 'Weights', 'weight'), (7, 'Batteries', 'battery'), (8, 'Motor Mounts', 'motormount'),
	(9, 'Main Blades', 'mainblades'), (10, 'Canopies', 'canopy'), (11, 'Booms', 'boom');
INSERT INTO component_groups_ref_components (ref_component_id, component_group_id) VALUES (7010, 2), (7052, 3), (7020, 4), (7030, 5),
	(7040, 6), (7050, 7), (7051, 8), (7053, 9), (7054, 10), (7055, 11);
INSERT INTO configured_models_component_groups (configured_model_id, component_group_id) VALUES (3925, 2), (3914, 3), (3926, 4), (3927, 5),
	(3928, 6), (3929, 7), (3930, 8), (3931, 9), (3932, 10), (3933, 11);
INSERT INTO ref_attribs (title, value, ref_component_id) SELECT title, value, ref_component_id FROM attribs WHERE configured_model_id BETWEEN 3914 AND 3923;
INSERT INTO ref_attribs (title, value, ref_component_id) VALUES ('Label', 'Weight', 7040), ('Image', 'weight.png', 7040),
	('Label', 'Motor Mount', 7051), ('Image', 'motormount.png', 7051), ('Label', 'Servo Horn', 7052), ('Image', 'servohorn.png', 7052);
INSERT INTO ref_attribs (title, value, ref_component_id) VALUES ('Resource', 'prefabs/Components/Servo', 7010),
	('Resource', 'prefabs/Components/Governor', 7020), ('Resource', 'prefabs/Components/Gyro', 7030), ('Resource', 'prefabs/Components/Weight', 7040),
	('Resource', 'prefabs/Components/Battery', 7050), ('Resource', 'prefabs/Components/MotorMount', 7051),
	('Resource', 'prefabs/Components/ServoHorn', 7052), ('Resource', 'prefabs/Components/MainBlades', 7053),
	('Resource', 'prefabs/Components/Canopy', 7054), ('Resource', 'prefabs/Components/Boom', 7055);
-- The Heli's objects (refdb.model_objects, each with its object_attributes): its main rotor (a rotor found by its
-- ident, Model.SetupComponentsFromDB, on its head's node, which carries its sound, with the node of its spinning disc; the
-- core keeps its head speed, which the HUD shows and other players get in a session) and a joint with its angular
-- limits (alimits, which the model editor edits under the object's id; its ident is the one the editor shows first).
INSERT INTO model_objects (id, model_id, class, ident) VALUES (1, 3912, 'rotor', 'MainRotor'), (2, 3912, 'constraint', 'D6.028');
INSERT INTO object_attributes (object_id, name, value) VALUES (1, 'scenenode', 'RotatingGraphics'), (1, 'dynamicnode', 'MainRotorDisc'),
	(2, 'alimits', '0 0 0');
-- Its tail rig's joints, whose anchors the model tools' rig places (ModelRig): the tail servo's link (D6.059, its anchor
-- on the servo horn), a tail grip's joint to the holder (one actor 'null'), the tail fork's joint to the slider (the rig
-- makes it a locked joint) and the four tail links that the rig finds by their idents (D6.044 to D6.047), each with its
-- two anchors.
INSERT INTO model_objects (id, model_id, class, ident) VALUES (3, 3912, 'constraint', 'D6.059'), (4, 3912, 'constraint', 'D6.101'),
	(5, 3912, 'constraint', 'D6.102'), (6, 3912, 'constraint', 'D6.044'), (7, 3912, 'constraint', 'D6.045'),
	(8, 3912, 'constraint', 'D6.046'), (9, 3912, 'constraint', 'D6.047');
INSERT INTO object_attributes (object_id, name, value) VALUES
	(3, 'scenenode', 'TailServo'), (3, 'actor0', 'Servo'), (3, 'actor1', 'TailLink'), (3, 'anchor0', 'ServoHornAnchor'), (3, 'anchor1', 'TailLinkAnchor'),
	(4, 'scenenode', 'TailGrip1'), (4, 'actor0', 'null'), (4, 'actor1', 'TailGrip'), (4, 'anchor0', 'GripAnchor0'), (4, 'anchor1', 'GripAnchor1'),
	(5, 'scenenode', 'TailFork'), (5, 'actor0', 'TailSlider'), (5, 'actor1', 'TailFork'), (5, 'ctype', 'FFFFFF'),
	(6, 'scenenode', 'TailForkLink0'), (6, 'anchor0', 'ForkLink0Anchor0'), (6, 'anchor1', 'ForkLink0Anchor1'),
	(7, 'scenenode', 'TailForkLink1'), (7, 'anchor0', 'ForkLink1Anchor0'), (7, 'anchor1', 'ForkLink1Anchor1'),
	(8, 'scenenode', 'TailHolderLink1'), (8, 'anchor0', 'HolderLink1Anchor0'), (8, 'anchor1', 'HolderLink1Anchor1'),
	(9, 'scenenode', 'TailHolderLink0'), (9, 'anchor0', 'HolderLink0Anchor0'), (9, 'anchor1', 'HolderLink0Anchor1');
-- Each of those joints, as the first, has its angular limits, which the model editor edits under its object id.
INSERT INTO object_attributes (object_id, name, value) VALUES (3, 'alimits', '0 0 0'), (4, 'alimits', '0 0 0'),
	(5, 'alimits', '0 0 0'), (6, 'alimits', '0 0 0'), (7, 'alimits', '0 0 0'), (8, 'alimits', '0 0 0'), (9, 'alimits', '0 0 0');
-- Its bodies that the core turns in flight, the main rotor's head and the tail rotor (rigid bodies, each by its scene node,
-- which the model poses from the core's part of that name: Model.BuildTransformationData; a helicopter's model also
-- finds these two by name).
INSERT INTO model_objects (model_id, class, ident) VALUES (3912, 'rigidbody', 'RotatingGraphics'), (3912, 'rigidbody', 'TailRotor');
INSERT INTO object_attributes (object_id, name, value) SELECT id, 'scenenode', ident FROM model_objects WHERE model_id = 3912 AND class = 'rigidbody';
-- Its pitch gauge, on the main blades (a pitchgauge object by its scene node): the main blades' panel asks the core to
-- show it (showPitchGauge), and the model shows it and its reading as the core's part of that name gives them.
INSERT INTO model_objects (model_id, class, ident) VALUES (3912, 'pitchgauge', 'PitchGauge');
INSERT INTO object_attributes (object_id, name, value) SELECT id, 'scenenode', ident FROM model_objects WHERE model_id = 3912 AND class = 'pitchgauge';

-- The hangar's shipped car (Resources/data/Model/Car.json, reference id 60, a nitro car): its configured_models
-- row under a group that My Models lists (220), enabled, with its four wheels, each under the scene node that
-- FourWheeledVehicle finds it by (the core keeps their state under those names), its fuel (the nitro share and
-- the smoke that its set-up panel edits) and the resource map row that names its prefab.
INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, resource_name, scenenode, crud) VALUES
	(60, 220, 45, 58, 'Car', NULL, 'Models/Car', NULL, 1),
	(61, 60, 46, 47, 'Wheel Left Front', 'WBwheel', NULL, 'WheelLeftFront', 1),
	(62, 60, 48, 49, 'Wheel Left Rear', 'WBwheel', NULL, 'WheelLeftRear', 1),
	(63, 60, 50, 51, 'Wheel Right Front', 'WBwheel', NULL, 'WheelRightFront', 1),
	(64, 60, 52, 53, 'Wheel Right Rear', 'WBwheel', NULL, 'WheelRightRear', 1);
INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, scenenode, crud) VALUES
	(65, 66, 55, 56, 'Fuel', 'WBfuel', '7060', 'Fuel', 1);
INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES
	('Label', 'Fuel', '7060', 60, 65, 'true'), ('Image', 'fuel.png', '7060', 60, 65, 'true'), ('class', 'default', '7060', 60, 65, 'true'),
	('FlEqNitroBoost', '15', '7060', 60, 65, 'true'), ('template', 'WhiteSmoke', '7060', 60, 65, 'true');
INSERT INTO ref_components (id, type, title, ref_component, enabled) VALUES (7060, 'fuel', 'Fuel', 'fuel', 'true');
INSERT INTO resourcemap (name, prefab, resourcetype) VALUES ('Car', 'Car', 'model');

-- The hangar's shipped multirotor (Resources/data/Model/Drone.json, reference id 70): its configured_models row
-- under a group that My Models lists (2666), enabled, the resource map row that names its prefab, and its
-- stabilisation settings (StabSettings, which the multirotor settings panel edits): one entry per flight mode
-- (by currentOptionId: 0 flybar, 1 angle, 2 horizon, 3 acro, 4 rate), each with the values the panel's sliders
-- edit (the roll P gain and roll rate); it flies in angle mode.
INSERT INTO configured_models (id, parent_id, lft, rght, name, resource_name, crud) VALUES (70, 2666, 59, 60, 'Drone', 'Models/Drone', 1);
INSERT INTO resourcemap (name, prefab, resourcetype) VALUES ('Drone', 'Drone', 'model');
INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES ('StabSettings', '{"currentOptionId":1,"settingsData":['
	|| '{"settings":[{"name":"Pid/Roll/P","value":"0.015"},{"name":"Rates/Roll","value":"200"}]},'
	|| '{"settings":[{"name":"Pid/Roll/P","value":"0.0375"},{"name":"Rates/Roll","value":"400"}]},'
	|| '{"settings":[{"name":"Pid/Roll/P","value":"0.045"},{"name":"Rates/Roll","value":"500"}]},'
	|| '{"settings":[{"name":"Pid/Roll/P","value":"0.06"},{"name":"Rates/Roll","value":"600"}]},'
	|| '{"settings":[{"name":"Pid/Roll/P","value":"0.06"},{"name":"Rates/Roll","value":"800"}]}]}', '', 70, 70, 'true');

-- The hangar's shipped plane (Resources/data/Model/Plane.json, reference id 80), the plainest plane that holds a
-- fixed-wing gyro (its set-up panel edits the prop stabilisation switch and the rudder rate gain) and the parts that
-- the model tools' plane rig reads by their nodes' names (ModelRig.CreateRig): a wing (WING), the engine's spinner
-- (SPINNER) and a wheel (WHEEL). Its configured_models row under a group that My Models lists (220), enabled, its
-- parts, and the resource map row that names its prefab.
INSERT INTO configured_models (id, parent_id, lft, rght, name, resource_name, crud) VALUES (80, 220, 61, 72, 'Plane', 'Models/Plane', 1);
INSERT INTO configured_models (id, parent_id, lft, rght, name, config_type, ref_component_id, scenenode, crud) VALUES
	(81, 82, 63, 64, 'Gyro', 'WBplanegyro', '7070', 'Gyro', 1), (83, 80, 66, 67, 'Wing', 'WBwing', '7071', 'WING', 1),
	(84, 80, 68, 69, 'Spinner', 'WBspinner', '7072', 'SPINNER', 1), (85, 80, 70, 71, 'Wheel', 'WBwheel', '7073', 'WHEEL', 1);
INSERT INTO attribs (title, value, ref_component_id, model_id, configured_model_id, applied) VALUES
	('Label', 'Gyro', '7070', 80, 81, 'true'), ('Image', 'gyro.png', '7070', 80, 81, 'true'), ('class', 'default', '7070', 80, 81, 'true'),
	('FlEqPlaneGyroPropStab', 'false', '7070', 80, 81, 'true'), ('FlEqPlaneGyroRudderRateGain', '0.5', '7070', 80, 81, 'true'),
	('Label', 'Wing', '7071', 80, 83, 'true'), ('Image', 'wing.png', '7071', 80, 83, 'true'), ('class', 'default', '7071', 80, 83, 'true'),
	('Label', 'Spinner', '7072', 80, 84, 'true'), ('Image', 'spinner.png', '7072', 80, 84, 'true'), ('class', 'default', '7072', 80, 84, 'true'),
	('Label', 'Wheel', '7073', 80, 85, 'true'), ('Image', 'wheel.png', '7073', 80, 85, 'true'), ('class', 'default', '7073', 80, 85, 'true');
INSERT INTO ref_components (id, type, title, ref_component, enabled) VALUES (7070, 'planegyro', 'Gyro', 'planegyro', 'true'),
	(7071, 'wing', 'Wing', 'wing', 'true'), (7072, 'spinner', 'Spinner', 'spinner', 'true'), (7073, 'wheel', 'Wheel', 'wheel', 'true');
INSERT INTO resourcemap (name, prefab, resourcetype) VALUES ('Plane', 'Plane', 'model');
-- The car's fuel and the plane's gyro each sit in a slot of their kind, as the Heli's parts do, whose group lists the
-- reference part (with the attribs the model ships its part with, and its Resource) for the part's Change.
INSERT INTO configured_models (id, parent_id, lft, rght, name) VALUES (66, 60, 54, 57, 'Fuels'), (82, 80, 62, 65, 'Gyros');
INSERT INTO component_groups (id, title, group_type) VALUES (12, 'Fuels', 'fuel'), (13, 'Plane Gyros', 'planegyro');
INSERT INTO component_groups_ref_components (ref_component_id, component_group_id) VALUES (7060, 12), (7070, 13);
INSERT INTO configured_models_component_groups (configured_model_id, component_group_id) VALUES (66, 12), (82, 13);
INSERT INTO ref_attribs (title, value, ref_component_id) SELECT title, value, ref_component_id FROM attribs WHERE configured_model_id IN (65, 81);
INSERT INTO ref_attribs (title, value, ref_component_id) VALUES ('Resource', 'prefabs/Components/Fuel', 7060), ('Resource', 'prefabs/Components/Gyro', 7070);

-- The virtual transmitter settings of the hangar's Heli (reference 3912), copied with the model when it is
-- picked: the boot scene's reverse switches (on is "1") and its dual rate and expo switches (on is "0"),
-- all off.
INSERT INTO virtual_tx (model_id, param, value) VALUES (3912, 'throttleRev', '0'), (3912, 'aileronRev', '0'),
	(3912, 'elevatorRev', '0'), (3912, 'rudderRev', '0'), (3912, 'pitch_reverse', '0'), (3912, 'dr', '1'), (3912, 'expo', '1');
-- Its sub-trims (0) and end points (100), its throttle and pitch curves (off; the points of the normal mode's
-- curves and of the three rpm switches' curves, as the database's own update lays the rpm curves out), its aileron
-- to rudder mix (off, rate 0) and its retracts (off, gear on channel 5).
INSERT INTO virtual_tx (model_id, param, value) VALUES (3912, 'thr_subtrim', '0'), (3912, 'ail_subtrim', '0'),
	(3912, 'ele_subtrim', '0'), (3912, 'rud_subtrim', '0'), (3912, 'pitch_subtrim', '0'), (3912, 'thr_epl', '100'),
	(3912, 'thr_eph', '100'), (3912, 'ail_epl', '100'), (3912, 'ail_eph', '100'), (3912, 'ele_epl', '100'),
	(3912, 'ele_eph', '100'), (3912, 'rud_epl', '100'), (3912, 'rud_eph', '100'), (3912, 'pitch_epl', '100'),
	(3912, 'pitch_eph', '100'), (3912, 'useThrCurves', '1'), (3912, 'thrCurveType', '0'), (3912, 'usePitCurves', '1'),
	(3912, 'pitCurveType', '0'), (3912, 'thrPoint0', '0'), (3912, 'thrPoint1', '25'), (3912, 'thrPoint2', '50'),
	(3912, 'thrPoint3', '75'), (3912, 'thrPoint4', '100'), (3912, 'thrPointi0', '0'), (3912, 'thrPointi1', '25'),
	(3912, 'thrPointi2', '50'), (3912, 'thrPointi3', '75'), (3912, 'thrPointi4', '100'), (3912, 'thrPointh0', '0'),
	(3912, 'thrPointh1', '25'), (3912, 'thrPointh2', '50'), (3912, 'thrPointh3', '75'), (3912, 'thrPointh4', '100'),
	(3912, 'thrPointRpm10', '100'), (3912, 'thrPointRpm11', '82'), (3912, 'thrPointRpm12', '73'), (3912, 'thrPointRpm13', '82'),
	(3912, 'thrPointRpm14', '100'), (3912, 'thrPointRpm20', '100'), (3912, 'thrPointRpm21', '82'),
	(3912, 'thrPointRpm22', '73'), (3912, 'thrPointRpm23', '82'), (3912, 'thrPointRpm24', '100'),
	(3912, 'thrPointRpm30', '100'), (3912, 'thrPointRpm31', '82'), (3912, 'thrPointRpm32', '73'), (3912, 'thrPointRpm33', '82'),
	(3912, 'thrPointRpm34', '100'), (3912, 'pitPoint0', '0'), (3912, 'pitPoint1', '25'), (3912, 'pitPoint2', '50'),
	(3912, 'pitPoint3', '75'), (3912, 'pitPoint4', '100'), (3912, 'pitPointi0', '0'), (3912, 'pitPointi1', '25'),
	(3912, 'pitPointi2', '50'), (3912, 'pitPointi3', '75'), (3912, 'pitPointi4', '100'), (3912, 'pitPointh0', '0'),
	(3912, 'pitPointh1', '25'), (3912, 'pitPointh2', '50'), (3912, 'pitPointh3', '75'), (3912, 'pitPointh4', '100'),
	(3912, 'pitPointRpm10', '0'), (3912, 'pitPointRpm11', '25'), (3912, 'pitPointRpm12', '50'), (3912, 'pitPointRpm13', '75'),
	(3912, 'pitPointRpm14', '100'), (3912, 'pitPointRpm20', '0'), (3912, 'pitPointRpm21', '25'), (3912, 'pitPointRpm22', '50'),
	(3912, 'pitPointRpm23', '75'), (3912, 'pitPointRpm24', '100'), (3912, 'pitPointRpm30', '0'), (3912, 'pitPointRpm31', '25'),
	(3912, 'pitPointRpm32', '50'), (3912, 'pitPointRpm33', '75'), (3912, 'pitPointRpm34', '100'), (3912, 'mix_ail_rud', '1'),
	(3912, 'mix_ail_rud_rate', '0'), (3912, 'retracts', '1'), (3912, 'gearChannel', '5');
-- Its general panel's trims (0) and transmitter mode (mode 2).
INSERT INTO virtual_tx (model_id, param, value) VALUES (3912, 'thr_trim', '0'), (3912, 'ail_trim', '0'),
	(3912, 'ele_trim', '0'), (3912, 'rud_trim', '0'), (3912, 'txMode', '2');
-- The car's, the multirotor's and the plane's (references 60, 70 and 80), which the same panels edit: the Heli's.
INSERT INTO virtual_tx (model_id, param, value) SELECT m.id, v.param, v.value FROM virtual_tx v, (SELECT 60 AS id UNION SELECT 70 UNION SELECT 80) m
	WHERE v.model_id = 3912;

-- The shipped sceneries (SceneryManager.m_Sceneries of the boot scene lists them; the selector shows them):
-- 17, the code's default scenery (DatabaseManager.GetCurrentSceneId), and 18, a race track. The resource
-- map gives the scene that each scenery's name loads.
INSERT INTO scenery (id, name) VALUES (17, 'Field'), (18, 'Circuit');
INSERT INTO resourcemap (name, prefab, resourcetype) VALUES ('Field', 'Field', 'scene'), ('Circuit', 'Circuit', 'scene');
