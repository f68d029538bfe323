-- Tables that both databases hold with the same columns (the user's copies and the reference rows),
-- run by the native core stand-in before user.sql or reference.sql when it creates a new database.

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

-- A model's virtual transmitter settings (the reference models' in refdb, copied with the model).
CREATE TABLE virtual_tx (
	id INTEGER PRIMARY KEY,
	model_id INTEGER,
	param TEXT,
	value TEXT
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
