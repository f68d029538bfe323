/*
 * Builds a physics-style joint description from a Properties bag: ids, actor and anchor names,
 * angular and translational limits, and one motion mode per axis taken from a "ctype" letter
 * string. Setup fills the fields, resolves the named children of the owner, and sets the enable
 * flag from the class name. SetupGameObject and WriteToDatabase later read those values. In the
 * editor, tripping the dirty flag re-applies the enable state, writes every edited field back to
 * the refdb tables as SQL updates, and asks ApplicationManager to reload the component. OnGUI can
 * print the names of the resolved objects at their screen positions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace weldetro
{
    [Serializable]
	public class ModelConstraint : ModelComponent
	{
        /// <summary>
        /// Each value maps to one ctype letter: LOCKED is 'L', LIMITED is 'R' and FREE is 'F'.
        /// Setup and WriteToDatabase convert in opposite directions, so the two mappings must stay
        /// in step.
        /// </summary>
        [Serializable]
        public enum D6Motion
        {
            LOCKED  = 0,
            LIMITED = 1,
            FREE    = 2,
        }

        [SerializeField] private GameObject m_ActorObject0;
        [SerializeField] private GameObject m_ActorObject1;
        [SerializeField] private GameObject m_AnchorObject0;
        [SerializeField] private GameObject m_AnchorObject1;
        /// <summary>
        /// Used as the row key in every WHERE clause that WriteToDatabase and updateAttrib build.
        /// </summary>
        [SerializeField] private int m_ObjectId;
        [SerializeField] private string m_Actor0 = string.Empty;
        [SerializeField] private string m_Actor1 = string.Empty;
        [SerializeField] private string m_Anchor0 = string.Empty;
        [SerializeField] private string m_Anchor1 = string.Empty;
        [SerializeField] private string m_SceneNode = string.Empty;
        [SerializeField] private string m_ClassName = string.Empty;
        [SerializeField] private float m_BreakForce;
        [SerializeField] private float m_BreakTorque;
        [SerializeField] private Vector3 m_Alimits = Vector3.zero;       // angularLimits
        [SerializeField] private Vector3 m_Tlimits = Vector3.zero;       // translationLimits
        /// <summary>
        /// Six entries: translational x, y, z, then angular x, y, z. Character i of ctype
        /// overwrites entry i, so ctype positions must line up with this order. For example,
        /// "LLLRFF" locks all translation, limits angular X and frees angular Y and Z.
        /// </summary>
        [SerializeField] private List<D6Motion> m_Motion = new List<D6Motion>() 
        {
            D6Motion.LOCKED,    // xMotion      ( LOCKED : 'L' )
            D6Motion.LOCKED,    // yMotion      ( LOCKED : 'L' )
            D6Motion.LOCKED,    // zMotion      ( LOCKED : 'L' )
            D6Motion.FREE,      // angularXMotion
            D6Motion.FREE,      // angularYMotion
            D6Motion.FREE       // angularZMotion
        };
        [SerializeField] private int m_Channel;
        [SerializeField] private bool m_EnableDebug = false;
        [SerializeField] private bool m_EnableDebugText = false;
        [SerializeField] private bool m_EnableLabelText = false;
        /// <summary>
        /// Setup derives this from the class name, and WriteToDatabase encodes it back as a
        /// trailing underscore. For example, "Hinge" is enabled, while a stored "Hinge_" reads back
        /// as disabled.
        /// </summary>
        [SerializeField] private bool m_EnableConstraint = true;

        /// <summary>
        /// OnUpdateEditor polls this flag and clears it after the write and reload, so each trip
        /// produces one database update.
        /// </summary>
        [Tooltip( "Tripping causes a database update." )]
        [SerializeField] private bool m_IsDirty = false;

        public int objectId
        {
            get { return m_ObjectId; }
            set { m_ObjectId = value; }
        }

        public string actor0
        {
            get { return m_Actor0; }
            set { m_Actor0 = value; }
        }

        public string actor1
        {
            get { return m_Actor1; }
            set { m_Actor1 = value; }
        }

        public string anchor0
        {
            get { return m_Anchor0; }
            set { m_Anchor0 = value; }
        }

        public string anchor1
        {
            get { return m_Anchor1; }
            set { m_Anchor1 = value; }
        }

        public string sceneNode
        {
            get { return m_SceneNode; }
            set { m_SceneNode = value; }
        }

        public string className
        {
            get { return m_ClassName; }
            set { m_ClassName = value; }
        }

        public float breakForce
        {
            get { return m_BreakForce; }
            set { m_BreakForce = value; }
        }

        public float breakTorque
        {
            get { return m_BreakTorque; }
            set { m_BreakTorque = value; }
        }

        public Vector3 alimits
        {
            get { return m_Alimits; }
            set { m_Alimits = value; }
        }

        public Vector3 tlimits
        {
            get { return m_Tlimits; }
            set { m_Tlimits = value; }
        }

        public List<D6Motion> constraintMotion
        {
            get { return m_Motion; }
            set { m_Motion = value; }
        }

        public int channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        /// <summary>
        /// Looks for a child of the owner that has this component's name, and shows or hides it
        /// according to the enable flag. If no such child exists, nothing changes.
        /// </summary>
        private void SetupGameObject()
        {
            GameObject go = Util.FindChildByName( m_Owner.gameObject, this.name );
            if ( go )
            {
                if ( m_EnableConstraint )
                {
                    go.SetActive( true );
                }
                else
                {
                    go.SetActive( false );
                }
            }
        }

        public override void Init()
        {
            SetupGameObject();
        }

        public override void Update()
        {
        }

        /// <summary>
        /// The scene object is toggled before the write so the editor view matches what is stored.
        /// The reload is keyed by hashName, and the flag is cleared last so a later edit can trip
        /// it again.
        /// </summary>
        public override void OnUpdateEditor()
        {
            if ( m_IsDirty )
            {
                SetupGameObject();
                WriteToDatabase();
                ApplicationManager appMgr = ApplicationManager.instance;
                if ( appMgr )
                    appMgr.ModelComponentReload( hashName );
                m_IsDirty = false;
            }
        }

        /// <summary>
        /// Runs the base setup first, then reads each property in turn. Any exception is logged
        /// rather than thrown, and every step after the failing one is skipped for that call.
        /// </summary>
        public override void Setup( Properties properties )
        {
            try
            {
                base.Setup( properties );

                int objectId = 0;
                // TryParse leaves the current objectId untouched when "id" is not a valid integer;
                // the same holds for channel below.
                if ( Int32.TryParse( properties.GetPropertyValue( "id" ), out objectId ) )
                    this.objectId = objectId;

                this.actor0 = properties.GetPropertyValue( "actor0" );
                this.actor1 = properties.GetPropertyValue( "actor1" );
                this.anchor0 = properties.GetPropertyValue( "anchor0" );
                this.anchor1 = properties.GetPropertyValue( "anchor1" );
                this.sceneNode = properties.GetPropertyValue( "scenenode" );
                this.className = properties.GetPropertyValue( "class" );
                // Any underscore anywhere in the class name disables the constraint, not only one
                // at the end.
                m_EnableConstraint = !className.Contains( "_" );

                int channel = 0;
                if ( Int32.TryParse( properties.GetPropertyValue( "channel" ), out channel ) )
                    this.channel = channel;

                // Angular limits.
                string alimitsValue = properties.GetPropertyValue( "alimits" );
                // Expects three numbers separated by single spaces. For example, "0 45 90" gives
                // (0, 45, 90). Fewer than three parts makes values[2] throw, and the catch then
                // skips ctype and the object lookups.
                string[] values = alimitsValue.Split( ' ' );
                m_Alimits.x = float.Parse( values[ 0 ], CultureInfo.InvariantCulture );
                m_Alimits.y = float.Parse( values[ 1 ], CultureInfo.InvariantCulture );
                m_Alimits.z = float.Parse( values[ 2 ], CultureInfo.InvariantCulture );

                // Translational limits.
                string tlimitsValue = properties.GetPropertyValue( "tlimits" );
                values = tlimitsValue.Split( ' ' );
                m_Tlimits.x = float.Parse( values[ 0 ], CultureInfo.InvariantCulture );
                m_Tlimits.y = float.Parse( values[ 1 ], CultureInfo.InvariantCulture );
                m_Tlimits.z = float.Parse( values[ 2 ], CultureInfo.InvariantCulture );

                string ctypeValue = properties.GetPropertyValue( "ctype" );
                // Letters other than L, F and R leave that axis at its previous mode. A ctype
                // shorter than six letters updates only the leading axes.
                for ( int i = 0; i < ctypeValue.Length; ++i )
                {
                    char ch = ctypeValue[ i ];
                    switch ( ch )
                    {
                        case 'L': constraintMotion[ i ] = D6Motion.LOCKED;
                            break;

                        case 'F': constraintMotion[ i ] = D6Motion.FREE;
                            break;

                        case 'R': constraintMotion[ i ] = D6Motion.LIMITED;
                            break;
                    }
                }

                // The references resolved here are the ones OnGUI draws; they are not looked up
                // again later.
                m_ActorObject0 = Util.FindChildByName( owner.gameObject, actor0 );
                m_ActorObject1 = Util.FindChildByName( owner.gameObject, actor1 );
                m_AnchorObject0 = Util.FindChildByName( owner.gameObject, anchor0 );
                m_AnchorObject1 = Util.FindChildByName( owner.gameObject, anchor1 );
            }
            catch ( Exception ex )
            {
                Debug.LogException( ex );
            }
        }

        public override void OnValidate()
        {
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for
        /// example, a'b becomes a''b. A null value becomes the empty string.
        /// </summary>
        private static string escapeSql( string value )
        {
            return value == null ? string.Empty : value.Replace( "'", "''" );
        }

        /// <summary>
        /// Updates one row of object_attributes, matched by attribute name and by this objectId,
        /// which is written as a quoted string literal.
        /// </summary>
        private void updateAttrib( string name, string value )
        {
            string query = "update refdb.object_attributes " +
                "SET value = '" + escapeSql( value ) + "' WHERE name='" + escapeSql( name ) + "' AND object_id = '" + objectId + "'";
            PluginManager.ExecuteQueryEditor( query );
        }

        public override void WriteToDatabase()
        {
            // Both branches first strip every underscore from the class name. The disabled branch
            // then appends exactly one, so repeated writes never pile up underscores.
            if ( m_EnableConstraint )
            {
                string newClassName = this.className.Replace( "_", string.Empty );
                string query = "update refdb.model_objects " +
                    "SET class = '" + escapeSql( newClassName ) + "' WHERE id = '" + objectId + "'";
                PluginManager.ExecuteQueryEditor( query );
            }
            else
            {
                string newClassName = this.className.Replace( "_", string.Empty );
                newClassName += '_';
                string query = "update refdb.model_objects " +
                    "SET class = '" + escapeSql( newClassName ) + "' WHERE id = '" + objectId + "'";
                PluginManager.ExecuteQueryEditor( query );
            }

            // These attribute names match the property keys that Setup reads, so a later Setup
            // picks up the written values.
            updateAttrib( "actor0", actor0 );
            updateAttrib( "actor1", actor1 );
            updateAttrib( "anchor0", anchor0 );
            updateAttrib( "anchor1", anchor1 );

            // Written in the same "x y z" form that Setup splits on spaces, using the current
            // culture-independent number format.
            updateAttrib( "tlimits", 
                tlimits.x.ToString( CultureInfo.InvariantCulture ) + " " + 
                tlimits.y.ToString( CultureInfo.InvariantCulture ) + " " + 
                tlimits.z.ToString( CultureInfo.InvariantCulture ) );

            updateAttrib( "alimits",
                alimits.x.ToString( CultureInfo.InvariantCulture ) + " " +
                alimits.y.ToString( CultureInfo.InvariantCulture ) + " " +
                alimits.z.ToString( CultureInfo.InvariantCulture ) );

            updateAttrib( "scenenode", sceneNode );

            // update the ctype to match the edits.
            string newConstraintType = string.Empty;
            // This is the inverse of the letter mapping in Setup. The default motion list produces
            // "LLLFFF".
            for ( int i = 0; i < constraintMotion.Count; ++i )
            {
                switch ( constraintMotion[ i ] )
                {
                    case D6Motion.LOCKED:
                        newConstraintType += 'L';
                        break;

                    case D6Motion.LIMITED:
                        newConstraintType += 'R';
                        break;

                    case D6Motion.FREE:
                        newConstraintType += 'F';
                        break;
                }
            }
            updateAttrib( "ctype", newConstraintType );
        }

        /// <summary>
        /// WorldToScreenPoint measures y upward from the bottom of the screen, while GUI rectangles
        /// measure y downward from the top, hence Screen.height minus y. The label box is a fixed
        /// 200 by 200 pixels. It needs a camera tagged as main.
        /// </summary>
        public void DrawText( GameObject go )
        {
            if ( go )
            {
                Vector3 point = Camera.main.WorldToScreenPoint( go.transform.position );
                GUI.Label(
                    new Rect()
                    {
                        position = new Vector2( point.x, Screen.height - point.y ),
                        size = Vector2.one * 200f
                    }, go.name );
            }
        }

        public void DrawLabel( GameObject go )
        {
        }

        public override void OnGUI()
        {
            // Either this component's own flag or the owner-wide setting turns the name text on,
            // but it is drawn only while running in the editor.
            if ( m_EnableDebugText || owner.showConstraintText )
            {
                if ( Application.isEditor )
                {
                    DrawText( m_AnchorObject0 );
                    DrawText( m_AnchorObject1 );
                    DrawText( m_ActorObject0 );
                    DrawText( m_ActorObject1 );
                }
            }

            if ( m_EnableLabelText || owner.showConstraintLabels )
            {
                DrawLabel( m_ActorObject0 );
                DrawLabel( m_ActorObject1 );
            }

            // The per-actor owner settings draw independently of the flag above, so a label can be
            // drawn twice in one pass.
            if ( owner.showConstraintLabel0 )
            {
                DrawLabel( m_ActorObject0 );
            }

            if ( owner.showConstraintLabel1 )
            {
                DrawLabel( m_ActorObject1 );
            }
        }
    }

    /// <summary>
    /// Carries the two body names as strings, defaulting to empty rather than null.
    /// </summary>
    [Serializable]
    public class ModelConstraintComponentData : ModelComponentData
    {
        public string m_RigidbodyA = string.Empty;
        public string m_RigidbodyB = string.Empty;
    }
}
