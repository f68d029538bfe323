-- Schema of the user database (the tables and columns that the code's SQL uses), run by the
-- native core stand-in when it creates a new user database. The reference database is attached
-- to it as "refdb" (see reference.sql).

CREATE TABLE settings (
	param TEXT,
	value TEXT
);

CREATE TABLE languages (
	iso_code TEXT,
	english_name TEXT,
	display_name TEXT,
	enabled INTEGER
);

-- State rows that the code only ever updates, so a new database must hold them. dblevel 16 is
-- the level the code assumes for a database without one (DatabaseManager.UpdateDatabaseLevel);
-- scenery_id 17 is the code's default scenery (DatabaseManager.GetCurrentSceneId).
INSERT INTO sim_states (param, value) VALUES ('dblevel', '16');
INSERT INTO sim_states (param, value) VALUES ('model_id', '0');
INSERT INTO sim_states (param, value) VALUES ('scenery_id', '17');
INSERT INTO sim_states (param, value) VALUES ('selected_row', '0');

-- Settings that the settings panels only ever update (their SQL has no insert); no value until
-- one is chosen, so the code's own defaults apply. fsaa must hold a sample count (0: off), as
-- the graphics panel reads any other text as XML; language and keyboard are the code's first
-- (i18n's native language, the layout shown first).
INSERT INTO settings (param) VALUES ('renderquality'), ('framerate'), ('fullscreen'), ('vsync');
INSERT INTO settings (param, value) VALUES ('fsaa', '0'), ('language', 'en'), ('keyboard', 'qwerty');
-- The audio panel's volumes (SystemSettingsAudio, percent) at the full volume a new install plays at (AudioListener,
-- SettingsManager), which the panel shows and writes back together when one of them moves.
INSERT INTO settings (param, value) VALUES ('mastervolume', '100'), ('ambientvolume', '100'), ('bladevolume', '100'),
	('tailbladevolume', '100'), ('motorvolume', '100');

-- The languages offered: the code's own (en) and the one whose .po file ships (StreamingAssets/languages).
INSERT INTO languages (iso_code, english_name, display_name, enabled) VALUES ('en', 'English', 'English', 1), ('de', 'German', 'Deutsch', 1);

-- Weather (WeatherDialog): calm air at the standard atmosphere's 15 C and 1013 mbar.
INSERT INTO sim_states (param, value) VALUES ('wind_direction', '0');
INSERT INTO sim_states (param, value) VALUES ('wind_strength', '0');
INSERT INTO sim_states (param, value) VALUES ('wind_turbulence', '0');
INSERT INTO sim_states (param, value) VALUES ('temperature', '15');
INSERT INTO sim_states (param, value) VALUES ('pressure', '1013');
-- Scenery day or night (ScenerySelector) and colour at 100 % (SceneryColour).
INSERT INTO settings (param, value) VALUES ('night_fly', 'false');
INSERT INTO settings (param, value) VALUES ('scenerysaturation', '100');
INSERT INTO settings (param, value) VALUES ('sceneryGamma', '100');

-- Blade slap (SystemSettingsSimulation): the simulation panel reads the value as a number; 100, the
-- value a first run sets (DatabaseManager.UpdateDatabaseLevel, SetupWizardDialog).
INSERT INTO settings (param, value) VALUES ('bladeslapfrequency', '100');
-- The simulation panel's other values, which it reads as numbers too (SystemSettingsSimulation), at their
-- first-run values: full simulation speed (percent), opaque blade discs (the panel shows the fraction as percent),
-- 3 s before a crashed model is reset, and the wizard's first flybarless response mode (1-based, as
-- SetupWizardDialog stores it).
INSERT INTO settings (param, value) VALUES ('simspeed', '100'), ('bladediskopacity', '1'), ('crashresettime', '3'),
	('defaultresponsemode', '1');

-- A new install's first run (DatabaseManager.UpdateDatabaseLevel, SetupWizardDialog.ClickFinish): it gives the
-- pilot the default model (setDefaultModel).
INSERT INTO settings (param, value) VALUES ('firstrun', 'true');

-- The HUD and visual transmitter visibility (UIStateManager.RestoreDialogState parses it on entering the
-- workbench or flight; SaveDialogState updates it): both hidden until the user shows them (the HUD with Q).
INSERT INTO settings (param, value) VALUES ('ui_visibility_state', '{"bHudVisible":false,"bVisualTxVisible":false}');

-- The transmitter map of the default make (Spektrum, ApplicationManager.UpdateRxmapData) that a new install flies with:
-- its helicopter (with its switch functions) and plane rows as refdb.rx_map has them (reference.sql); the program adds
-- the drone, car and switch rows itself when they are missing (UpdateRxmapData), but not these.
INSERT INTO rx_map (channel, value, type, cmap, reverse, emulation)
SELECT column1, column2, column3, column1 - 1, 'false', 'Spektrum'
FROM (VALUES
	(1, 'Throttle', 'heli'), (2, 'Aileron', 'heli'), (3, 'Elevator', 'heli'), (4, 'Rudder', 'heli'),
	(5, 'Gyro', 'heli'), (6, 'Collective Pitch', 'heli'), (7, 'Aux2', 'heli'), (8, 'Aux3', 'heli'),
	(1, 'Throttle', 'plane'), (2, 'Aileron', 'plane'), (3, 'Elevator', 'plane'), (4, 'Rudder', 'plane'),
	(5, 'Gear', 'plane'), (6, 'Flaps', 'plane'), (7, 'Aux2', 'plane'), (8, 'Aux3', 'plane'),
	(9, 'Normal', 'plane'), (10, 'IdleUp', 'plane'), (11, 'ThrottleHold', 'plane'));
INSERT INTO rx_map (channel, value, type, cmap, reverse, emulation)
SELECT column1, column2, 'heli', '{"axis":-1,"button":-1,"minRange":0.0,"maxRange":1.0,"isReversed":false,"isToggleMode":false,"controlData":[]}', 'false', 'Spektrum'
FROM (VALUES (9, 'Normal'), (10, 'IdleUp'), (11, 'ThrottleHold'), (12, 'RPM1'), (13, 'RPM2'), (14, 'RPM3'),
	(19, 'GroundLight'), (20, 'BailOut'), (23, 'DualRates'), (24, 'Weapons'));
-- The input settings for that make, which the input code reads at start (WeldetroInputManager, Transmitter's default
-- profile): the make, and the adapter the set-up wizard offers first (a game controller).
INSERT INTO settings (param, value) VALUES ('txmake', 'Spektrum'), ('adapter_mode', 'gamepad');
