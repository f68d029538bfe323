/*
 * Fills two scrolling lists from the Mp3PlayerListData singleton: one row per non-empty folder
 * path and one row per track. Each row is an Mp3Item whose index is its row position. The lists
 * rebuild on enable and visibility, after a file-browser submit adds a path, when the list data
 * raises buildDataComplete, and when action data is set. Start subscribes to the two static events
 * and OnDestroy removes both handlers, so the events do not keep calling a destroyed list.
 * Removing a folder uses the MP3 player's selected path index.
 */
using UnityEngine;
using Crosstales.FB;
using System.IO;

namespace weldetro
{

    public class Mp3PlayerList : MonoBehaviour
    {

        [SerializeField]
        GameObject m_Content = null;

        [SerializeField]
        GameObject m_PathsContent = null;


        [SerializeField]
        GameObject m_Mp3ItemPrefab = null;

        [SerializeField]
        SettingsSwitch m_RepeatTrackSwitch = null;

        [SerializeField]
        SettingsSwitch m_CrashRestartSwitch = null;

        [SerializeField]
        SettingsSwitch m_BeepDelaySwitch = null;

        [SerializeField]
        UnityEngine.UI.Slider m_DelayTimeSlider = null;

        [SerializeField]
        UnityEngine.UI.Slider m_VolumeSlider = null;

        /// <summary>
        /// SetMp3FilesInfo stores this value, but Populate builds its rows from the list-data
        /// singleton rather than from this field.
        /// </summary>
        [SerializeField]
        json.s_action m_Data = null;

        void OnBecameVisible()
        {
            Setup();
        }

        void OnEnable()
        {
            Setup();
        }

        void OnDisable()
        {
        }

        void Setup()
        {
            Populate();
            PopulatePaths();
        }

        // Use this for initialization
        void Start()
        {
            // setup callbacks
            FileBrowserDialog.submitClicked += ClickFileDialogSubmit;
           
            // The subscriptions are made in Start. The first fill comes from OnEnable's Setup,
            // which runs earlier.
            Mp3PlayerListData.buildDataComplete += BuildDataComplete;
        }

        public void OnDestroy()
        {
            // Both handlers added in Start are removed here, so the static events stop referencing
            // this object.
            FileBrowserDialog.submitClicked -= ClickFileDialogSubmit;
            Mp3PlayerListData.buildDataComplete -= BuildDataComplete;
        }


        public void ClickFileDialogSubmit( string filePath )
        {
            ApplicationManager appManager = ApplicationManager.instance;
            if ( appManager )
            {
                // remove backslash
                filePath = filePath.Replace("\\", "/");

                Mp3PlayerListData mpd = Mp3PlayerListData.instance;
                mpd.AddPath(filePath);
                PopulatePaths();
                Populate();
            }
        }

        public void PopulatePaths()
        {
            try
            {
                // This returns before the old rows are destroyed, so the previous rows stay shown.
                if (!m_Mp3ItemPrefab)
                    return;

                // get the item prefab size
                Vector2 v2ItemSize = Vector2.zero;
                RectTransform itemRect = m_Mp3ItemPrefab.GetComponent<RectTransform>();
                if (itemRect)
                {
                    v2ItemSize = itemRect.sizeDelta;
                }

                // remove all children
                Util.DestroyAllChildren(m_PathsContent);


                int numItems = 0;

                Mp3PlayerListData mpd = Mp3PlayerListData.instance;


                // for each model
                foreach ( string path in mpd.mp3ListData.paths)
                {
                    // Null or empty paths are skipped and not counted, so a row's index counts
                    // only shown rows. With an empty entry before it, that index is lower than the
                    // path's position in the list.
                    if (string.IsNullOrEmpty(path ) )
                        continue;

                    // create a new list item and populate it with relevant data
                    {
                        GameObject mp3ItemObj = GameObject.Instantiate(m_Mp3ItemPrefab);
                        if (mp3ItemObj)
                        {
                            mp3ItemObj.transform.SetParent(m_PathsContent.transform, false);

                            Mp3Item mp3Item = mp3ItemObj.GetComponent<Mp3Item>();
                            if ( mp3Item)
                            {
                                string fileName = path;


                                // remove backslash
                                fileName = fileName.Replace("\\", "/");
       
                                mp3Item.SetLabel(fileName);
                                // A folder row gets a file_data whose name and path both equal the
                                // folder.
                                mp3Item.SetFilePath(fileName);
                                mp3Item.isPath = true;
                                // OnClick writes this index to the player's selectedPath, and
                                // RemovePath passes that value on.
                                mp3Item.index = numItems;

                            }

                        }

                    }

                    numItems++;
                }

                // update height of scroll rect
                if (m_PathsContent)
                {
                    RectTransform contentRect = m_PathsContent.GetComponent<RectTransform>();
                    if (contentRect)
                    {
                        Vector2 v = contentRect.sizeDelta;
                        // The height is the row count plus one spare row, each row being the item
                        // height plus 50. For example, 3 paths with items 30 high give (3 + 1) *
                        // (30 + 50) = 320.
                        v.y = ( numItems + 1 ) * (v2ItemSize.y + 50);

                        contentRect.sizeDelta = v;
                    }
                }



            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void AddPath()
        {
            // The file-browser plugin opens a folder picker titled "Open Folder" with no start
            // folder, and the result is normalised to forward slashes.
            string directory = Crosstales.FB.FileBrowser.OpenSingleFolder("Open Folder", ""); // string.Empty
            directory = directory.Replace("\\", "/");

            Mp3PlayerListData mpd = Mp3PlayerListData.instance;
            mpd.AddPath(directory);

            // No repopulation happens in this method. The lists refresh through BuildDataComplete
            // if the list data raises that event.
            mpd.BuildData();
        }

        public void RemovePath()
        {
            MP3Player mp3Player = MP3Player.instance;
            Mp3PlayerListData mpd = Mp3PlayerListData.instance;
            // The index passed on is whatever folder row was last clicked, and this method does
            // not repopulate the lists itself.
            mpd.RemovePath(mp3Player.selectedPath);
        }

        public void BuildDataComplete()
        {
            PopulatePaths();
            Populate();
        }

        public void Populate()
        {
            try
            {
                if (!m_Mp3ItemPrefab)
                    return;

                // get the item prefab size
                Vector2 v2ItemSize = Vector2.zero;
                RectTransform itemRect = m_Mp3ItemPrefab.GetComponent<RectTransform>();
                if (itemRect)
                {
                    v2ItemSize = itemRect.sizeDelta;
                }

                // remove all children
                Util.DestroyAllChildren(m_Content);


                int numItems = 0;

                Mp3PlayerListData mpd = Mp3PlayerListData.instance;


                // for each model
                foreach (Mp3PlayerListData.Mp3Data data in mpd.mp3ListData.data)
                {
                    // create a new list item and populate it with relevant data
                    {
                        GameObject mp3ItemObj = GameObject.Instantiate(m_Mp3ItemPrefab);
                        if (mp3ItemObj)
                        {
                            mp3ItemObj.transform.SetParent(m_Content.transform, false);

                            Mp3Item mp3Item = mp3ItemObj.GetComponent<Mp3Item>();
                            if ( mp3Item)
                            {
                                // The label defaults to the file name from the path, and a
                                // non-empty title replaces it.
                                string fileName = Path.GetFileName(data.filePath);
                                if ( !string.IsNullOrEmpty( data.title) )
                                {
                                    fileName = data.title;
                                }

                                string track = string.Empty;

                                if (!string.IsNullOrEmpty(data.track))
                                {
                                    // A non-empty track adds a prefix. For example, track "3" with
                                    // no title and a path ending "song.mp3" gives the label "3)
                                    // song.mp3".
                                    track = data.track + ") ";
                                }

                                mp3Item.SetLabel(track + fileName);
                                // The full path is kept so that clicking the row can load the
                                // file.
                                mp3Item.SetFilePath(data.filePath);
                                mp3Item.isPath = false;
                                // OnClick writes this index to the player's selectedMp3.
                                mp3Item.index = numItems;

                            }

                        }

                    }

                    numItems++;
                }

                // update height of scroll rect
                if (m_Content)
                {
                    RectTransform contentRect = m_Content.GetComponent<RectTransform>();
                    if (contentRect)
                    {
                        Vector2 v = contentRect.sizeDelta;
                        v.y = (numItems + 1) * (v2ItemSize.y + 50);

                        contentRect.sizeDelta = v;
                    }
                }



            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }


        public void SetMp3FilesInfo(json.s_action data)
        {
            // The data is stored and the track list rebuilt, but the rows still come from the
            // list-data singleton.
            m_Data = data;
            Populate();
        }

    }
}
