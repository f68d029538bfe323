/*
 * Base class for component configuration panels. Enabling a panel runs Setup after one frame and a
 * further 0.1 seconds, and subclasses override Setup to load the selected component's attribs into
 * their controls. isInitialising lets subclass handlers ignore control events raised during that
 * load. updateAttribs and getComponentInformationQuery build SQL against the attribs table for the
 * row ApplicationManager marks as selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace weldetro
{
    public class ComponentConfigPanel : MonoBehaviour
    {
        [SerializeField]
        ModelComponent.EModelComponentType m_ComponentType;
        public ModelComponent.EModelComponentType componentType
        {
            get { return m_ComponentType; }
            set { m_ComponentType = value; }
        }

        [SerializeField]
        string m_ConfigType                                     = string.Empty;
        public string configType
        {
            get { return m_ConfigType; }
            set { m_ConfigType = value; }
        }

        /// <summary>
        /// Raised by subclass Setup methods while loading; their handlers return early while it is
        /// set.
        /// </summary>
        [SerializeField]
        bool m_IsInitialising                                   = false;
        public bool isInitialising
        {
            get { return m_IsInitialising; }
            set { m_IsInitialising = value; }
        }

        /// <summary>
        /// Each enable starts the delayed Setup; subclasses that override OnEnable call the base to
        /// keep this.
        /// </summary>
        public virtual void OnEnable()
        {
            StartCoroutine(SetupCoroutine());
        }

        public virtual void OnDisable()
        {

        }
        public virtual void Start()
        {

        }

        public virtual void Update()
        {

        }

        /// <summary>
        /// Waits one frame and then 0.1 seconds before calling Setup.
        /// </summary>
        private IEnumerator SetupCoroutine()
        {
            yield return null;

            yield return new WaitForSeconds(0.1f);

            Setup();
        }

        public virtual void Setup()
        {

        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a SQL string literal, e.g. a'b
        /// becomes a''b; null stays null.
        /// </summary>
        private static string escapeSql(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Only updates existing rows that match the title, applied flag, selected component and
        /// current sim model; no row is inserted when none matches.
        /// </summary>
        public void updateAttribs(string title, string value, string applied)
        {


            ApplicationManager appManager       = ApplicationManager.instance;

            int id                              = appManager.selectedComponentRowId;

            string query                        = "update attribs set value = '" + escapeSql(value) + "' where applied = '" + escapeSql(applied) + "' AND title = '" + escapeSql(title) + "' AND configured_model_id = '" + id.ToString() + "' AND model_id = (select value from sim_states where param = 'model_id')";

            appManager.ExecuteQueryAsync(query);



        }

        /// <summary>
        /// Builds the same update query as the three-argument overload.
        /// </summary>
        public void updateAttribs(string title, string value, string applied, string tag)
        {
            ApplicationManager appManager       = ApplicationManager.instance;

            int id                              = appManager.selectedComponentRowId;

            string query                        = "update attribs set value = '" + escapeSql(value) + "' where applied = '" + escapeSql(applied) + "' AND title = '" + escapeSql(title) + "' AND configured_model_id = '" + id.ToString() + "' AND model_id = (select value from sim_states where param = 'model_id')";

            appManager.ExecuteQueryAsync(query);



        }

        /// <summary>
        /// Returns title and value rows for a fixed list of attribute titles of the selected
        /// component, sorted by title; the servo panel scans these rows by title.
        /// </summary>
        public weldetro.json.query getComponentInformationQuery()
        {
            ApplicationManager appManager = ApplicationManager.instance;

            int id = appManager.selectedComponentRowId;

            string query = "SELECT title, value FROM attribs WHERE applied = 'true' AND title IN ('Make','Model','Capacity','Voltage','Weight','Chemistry','FlightWeight','Length','FlEqPinionGearTeeth','Type','Label1','Speed 4.8V','Speed 6V','Speed 8V','Torque 4.8V','Torque 6V','Torque 8V','Colour','Size','KV') AND configured_model_id = '" + id.ToString() + "' ORDER BY title ASC";

            return appManager.ExecuteQuery(query);
        }

        public virtual void OnClickApply()
        {

        }

        public virtual void OnClickCancel()
        {

        }

        public virtual void OnConfigClose()
        {

        }
    }
}
