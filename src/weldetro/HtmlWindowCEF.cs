/*
 * Owns the Texture2D into which the native plugin draws the HTML dialog named dialogName, and
 * passes that texture's native pointer and size to PluginManager.SetDialogTextureData.
 * UpdateResources drives everything. It copies visibility from the HtmlDialog on the same
 * GameObject and frees the texture while hidden. While visible it creates or resizes the texture
 * to width by height, which HtmlDialog.Reset sets through SetSize, then binds it to the RawImage
 * or renderer and registers the pointer again. Before a texture is destroyed or resized, the
 * plugin's pointer is cleared to IntPtr.Zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Event = UnityEngine.Event;

namespace weldetro 
{
	public class HtmlWindowCEF : MonoBehaviour {

		public HtmlDialog htmlDialog
		{
			get { return m_HtmlDialog; }
			set { m_HtmlDialog = value; }
		}

		public int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public string dialogName
		{
			get { return m_DialogName; }
			set { m_DialogName = value; }
		}

		// The texture that is rendered each frame.
		public Texture2D m_Texture = null;

		public Texture2D texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}

		// Flip this property to flip the rendered surface horizontally.
		public bool m_FlipX = false;

		public bool flipX
		{
			get { return m_FlipX; }
			set { m_FlipX = value; }
		}

		// Flip this property to flip the rendered surface vertically.
		public bool m_FlipY = false;

		public bool flipY
		{
			get { return m_FlipY; }
			set { m_FlipY = value; }
		}

		public bool m_Visible = false;

		public bool visible
		{
			get { return m_Visible; }
			set
			{
				if (m_Visible != value) 
				{
					m_Visible = value;
				}
			}
		}

		public int m_Data = 0;

		public string m_DialogName = "null";

		public int m_Width = 512;
		public int m_Height = 512;
		
		HtmlDialog m_HtmlDialog; // the HTML dialog that this window is rendered on top of

		// ####################################################################	
		// ####################################################################	
		// #### Public Interface

		public void SetSize(int width, int height)
		{
			this.width = width;
			this.height = height;
		}


		private void AssignTexture()
		{
			RawImage rawImage = GetComponent<RawImage>();
			Renderer renderer = GetComponent<Renderer>();

			// A RawImage takes priority over a Renderer, and the flip flags apply only on the
			// Renderer path.
			if (rawImage) 
			{
				rawImage.texture = this.texture;
			} 
			else if (renderer && renderer.material) 
			{
				renderer.material.mainTexture = this.texture;
				// Abs keeps the existing scale size and the flip flags set only the sign, so
				// repeated calls do not toggle the flip: a scale of (2, 1) with flipX gives (-2,
				// 1).
				renderer.material.mainTextureScale = new Vector2(Mathf.Abs(renderer.material.mainTextureScale.x) * (flipX ? -1.0f : 1.0f), Mathf.Abs(renderer.material.mainTextureScale.y) * (flipY ? -1.0f : 1.0f));

			} 
			else 
			{
				Debug.LogWarning("There is no Renderer or guiTexture attached to this GameObject! AwesomiumUnityWebTexture will render to a texture but it will not be visible.");
			}
		}

		/// <summary>
		/// Visibility is copied from the dialog on each call, so any value written directly to
		/// visible is overwritten whenever a dialog is attached.
		/// </summary>
		public void UpdateResources()
		{
			// attach to HTML dialog if it's not already attached
			if (!htmlDialog)
			{
				htmlDialog = gameObject.GetComponent<HtmlDialog>();
			}

			if (htmlDialog)
			{
				visible = htmlDialog.visible;
			}

			if (!visible)
			{
				if(texture)
				{
					// Clearing the plugin pointer has to come before Destroy and nulling
					// m_Texture, because MakeTextureDataNull acts only while texture is set.
					// AssignTexture then removes the destroyed texture from the RawImage or
					// material.
					MakeTextureDataNull();

					// release
					GameObject.Destroy(texture);
					m_Texture = null;
					AssignTexture();
				}
			}
			else
			{
				if(texture)
				{
					// Only a size mismatch reallocates, so a visible window whose size is
					// unchanged does no work on a call.
					if(texture.width != width || texture.height != height)
					{
						Resize(width, height);
						AssignTexture();
						UpdatePlugin();
					}
				}
				else
				{
					Resize(width, height);
					AssignTexture();
					UpdatePlugin();
				}
			}
		}

		// resize the texture used by the HTML window
        private void Resize(int _Width, int _Height)
		{
			try
			{	
				width = _Width;
				height = _Height;

                TextureFormat textureFormat = TextureFormat.RGBA32;
                UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType = SystemInfo.graphicsDeviceType;
                // The pixel layout depends on the graphics API: BGRA32 on Direct3D 11 and RGBA32
                // everywhere else.
                if(graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Direct3D11)
                {
                    textureFormat = TextureFormat.BGRA32;
                }

                ApplicationManager applicationManager = ApplicationManager.instance;
                PluginManager pluginManager = applicationManager.pluginManager;

                if (this.texture == null)
				{		
					// New textures are created without mipmaps and as linear, which is what the
					// last argument set to true does.
					this.texture = new Texture2D(width, height, textureFormat, false, true);
                }
				else if (this.texture.width != width || this.texture.height != height)
				{
                    // Needed or our texture will have an invalid pointer!
                    pluginManager.SetDialogTextureData(dialogName, IntPtr.Zero, 0, 0);

                    this.texture.Resize(width, height, textureFormat, false);
                    // Uploads the resized texture without building mipmaps and keeps it readable
                    // on the CPU.
                    this.texture.Apply(false, false);
				}

				// Fills the texture with transparent black, so a newly created or resized texture
				// starts fully clear.
				PRIBETRO.FBTextureUtil.SetTexturePixelColours(texture, width, height, new Color32(0, 0, 0, 0));
			}
			catch (System.Exception e)
			{
				// On failure the plugin pointer is cleared, so the plugin is not left holding the
				// old native pointer.
				MakeTextureDataNull();
				Debug.LogException(e);
			}
		}

        // Update the Plugin with the Texture Data - Needed after texture resizes or the Pointer may become invalid!
        public void UpdatePlugin()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                PluginManager pluginManager = applicationManager.pluginManager;

                if (this.texture)
                {
                    pluginManager.SetDialogTextureData(dialogName, this.texture.GetNativeTexturePtr(), width, height);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }

        public void MakeTextureDataNull()
        {
            try
            {
                ApplicationManager applicationManager = ApplicationManager.instance;
                PluginManager pluginManager = applicationManager.pluginManager;

                if (this.texture)
                {
                    pluginManager.SetDialogTextureData(dialogName, IntPtr.Zero, 0, 0);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
	}
}
