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
