/*
 * A single row in the MP3 player's lists, standing for either a folder path (isPath) or a track.
 * It carries its label, file data and position in its list. Clicking a track row loads that track
 * into the player dialog. Clicking either kind of row records its index on the MP3 player as the
 * selected path or the selected track.
 */
using UnityEngine;
using UnityEngine.UI;
namespace weldetro
{
    public class Mp3Item : MonoBehaviour
    {
        
        [SerializeField]
        Text m_FilenameText = null;

        /// <summary>
        /// This decides which of the MP3 player's selection indices OnClick writes and whether the
        /// dialog loads the row's file.
        /// </summary>
        [SerializeField]
        bool m_IsPath = false;

        public bool isPath
        {
            get => m_IsPath;
            set => m_IsPath = value;
        }

        [SerializeField]
        json.file_data m_Info = null; // file information including file path

        public json.file_data info
        {
            get => m_Info; 
            set => m_Info = value;
        }

        /// <summary>
        /// The value is -1 until the list assigns the row's position.
        /// </summary>
        [SerializeField]
        int m_Index = -1;

        public int index
        {
            get => m_Index;
            set => m_Index = value;
        }

        public void SetLabel( string fileName )
        {
            m_FilenameText.text = fileName;
        }

        public void SetFilePath( string fileName )
        {
            try
            {
                // A fresh file_data replaces any info set earlier through Setup. Its name and path
                // are both the given string.
                m_Info = new json.file_data();
                m_Info.fileName = fileName;
                m_Info.filePath = fileName;
            }
            catch (System.Exception e )
            {
                Debug.LogException(e);
            }
        }

        public void Setup(json.file_data info)
        {
            try
            {
                m_Info = info;

                // A null info is stored first, then the label assignment throws, and the exception
                // is logged.
                m_FilenameText.text = info.fileName;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Loads a track row's file into the player dialog, then records the selection in the
        /// player's folder or track index.
        /// </summary>
        public void OnClick()
        {
            try
            {
                UIManager uiManager = UIManager.instance;
                if (uiManager && !isPath)
                {
                    // Only a track row is loaded into the dialog; a folder row just records
                    // its selection below.
                    uiManager.mp3PlayerDialog.info = m_Info;

                    uiManager.mp3PlayerDialog.LoadMp3();

                }

                // The player instance is not null-checked. If it is missing, the exception is only
                // logged, after a track row has already been loaded into the dialog.
                MP3Player mp3Player = MP3Player.instance;
                if ( isPath)
                {
                    mp3Player.selectedPath = index;
                }
                else
                {
                    mp3Player.selectedMp3 = index; 
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

    }
}
