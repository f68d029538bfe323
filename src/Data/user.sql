-- Schema of the user database (the tables and columns that the code's SQL uses), run by the
-- native core stand-in when it creates a new user database. The reference database is attached
-- to it as "refdb" (see reference.sql).

CREATE TABLE settings (
	param TEXT,
	value TEXT
);

CREATE TABLE sim_states (
	param TEXT,
	value TEXT
);

-- Same definition as the one Transmitter.SaveTxProfile recreates.
CREATE TABLE rx_map (
	id INTEGER PRIMARY KEY NOT NULL,
	channel INTEGER DEFAULT (null),
	value TEXT,
	type TEXT,
	cmap INTEGER,
	reverse TEXT,
	emulation TEXT,
	offset FLOAT DEFAULT 0.0,
	multiplier FLOAT DEFAULT 1.0,
	low_multiplier FLOAT DEFAULT 1,
	high_multiplier FLOAT DEFAULT 1
);

CREATE TABLE attribs (
	id INTEGER PRIMARY KEY,
	title TEXT,
	value TEXT,
	ref_component_id TEXT,
	model_id INTEGER,
	configured_model_id INTEGER,
	applied TEXT
);

-- A nested set: a model and its parts lie between the model's lft and rght.
CREATE TABLE configured_models (
	id INTEGER PRIMARY KEY,
	parent_id INTEGER,
	lft INTEGER,
	rght INTEGER,
	name TEXT,
	config_type TEXT,
	ref_component_id TEXT,
	ref_model_row_id INTEGER,
	scenenode TEXT,
	channel INTEGER,
	crud INTEGER,
	model_image TEXT,
	resource_name TEXT
);

CREATE TABLE virtual_tx (
	id INTEGER PRIMARY KEY,
	model_id INTEGER,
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
INSERT INTO settings (param) VALUES ('renderquality'), ('framerate'), ('fullscreen'), ('vsync'),
	('simspeed'), ('bladediskopacity'), ('bladeslapfrequency'), ('crashresettime'), ('defaultresponsemode');
INSERT INTO settings (param, value) VALUES ('fsaa', '0'), ('language', 'en'), ('keyboard', 'qwerty');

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
