/*
 * Ties a scene object to a reference component id. SetupCollision is shown as an inspector button.
 * It looks for any child whose name contains "CD_". If one is found, it serializes the object's
 * scene node data to JSON and stores that as the nodeJsonData attribute in ref_attribs for refId.
 * The row is inserted when missing and updated otherwise. Without such a child nothing is written,
 * and any stored value stays as it was.
 */
using weldetro.json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace weldetro
{
    public class ModelSwappableComponent : MonoBehaviour
    {

        /// <summary>
        /// Used as ref_component_id in the queries below; it must match the component's row in the
        /// reference database.
        /// </summary>
        [SerializeField]
        private int m_RefId;

        public int refId
        {
            get
            {
                return m_RefId;
            }

            set
            {
                m_RefId = value;
            }
        }

        // Use this for initialization
        void Start()
        {


        }

        // Update is called once per frame
        void Update()
        {
        }


        /// <summary>
        /// The Odin Inspector Button attribute draws a medium-sized inspector button that calls
        /// this method in the editor.
        /// </summary>
        [Button(ButtonSizes.Medium)]
        public void SetupCollision()
        {
            bool containsCollisionData = false;

            List<GameObject> children = Util.GetAllChildren(this.gameObject);
            foreach (GameObject child in children)
            {
                // The test is a case-sensitive substring check anywhere in the name, so a name
                // like Wheel_CD_1 counts. The loop stops at the first match.
                if (child.name.Contains("CD_"))
                {
                    containsCollisionData = true;
                    break;
                }
            }


            if (containsCollisionData)
            {
                scene_node_data snd = Util.ToJsonStruct(this.gameObject);

                string sndString = JsonUtility.ToJson(snd);
                // Single quotes are doubled so the JSON text can sit inside the single-quoted SQL
                // literals below.
                string escapedSndString = sndString.Replace("'", "''");

                String attributeQuery = "SELECT * FROM `ref_attribs` where title = 'nodeJsonData' and ref_component_id = '" + this.refId + "'";

                query q = PluginManager.ExecuteQueryEditorRefDB(attributeQuery);
                // Existence check first. With no matching row, a new row is inserted with NULL
                // passed for id; otherwise the existing value is replaced.
                if (q.rows.Count == 0)
                {
                    string insertQuery = "INSERT INTO `ref_attribs`(`id`,`title`,`value`,`ref_component_id`,`ref_component_title`) VALUES(NULL, 'nodeJsonData', '" + escapedSndString + "', '" + this.refId + "', NULL);";
                    PluginManager.ExecuteQueryEditorRefDB(insertQuery);
                }
                else
                {
                    // Updates every row with this refId and title, so if several exist they all
                    // receive the same JSON.
                    string updateQuery = "UPDATE ref_attribs SET value = '" + escapedSndString + "' where ref_component_id = '" + this.refId + "' and title='nodeJsonData'";
                    PluginManager.ExecuteQueryEditorRefDB(updateQuery);
                }
            }
        }
    }
}
