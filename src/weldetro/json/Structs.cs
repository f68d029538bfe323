/*
 * Declares serializable plain-data structs with public fields: name-value attributes, camera
 * settings, state-machine event data with new, previous and current state numbers, model load
 * records, and plugin events that carry a type and four string arguments.
 */
using System;

namespace weldetro.json
{
    [Serializable]
    public struct Attribute
    {
        public string name;

        public string value;
    }
	[Serializable]
	public struct camera_data
	{
		public bool active;

		public float yFOV;

		public float nearDistance;

		public float farDistance;
	}

	[Serializable]
	public struct fsm_data
	{
		public string name;

		public string eventName;

		public int newState;

		public int previousState;

		public int currentState;
	}

	[Serializable]
	public struct model_load_data
	{
		public string name;

		public string resource;

		public int modelId;

		public int modelReferenceId;

		public string prefab;
	}

	[Serializable]
	public struct plugin_event
	{
		public string type;

		public string arg1;

		public string arg2;

		public string arg3;

		public string arg4;
	}
}
