/*
 * A dialog that loads and saves AirFoilCurve data as raw 32-bit float .dat files. ClickOpen asks
 * UIStateManager for a file dialog on streamingAssets/data. The static
 * FileBrowserDialog.submitClicked event reaches ClickFileDialogSubmit, which stores the path, and
 * FileOpen decodes the bytes into floats for SetData. ClickSave writes GetData back to the stored
 * path. ClickReset writes it to a fixed MainFoil.dat and then asks ApplicationManager to reset the
 * model.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

namespace weldetro{
public class AirFoilPanel:UIDialog
{
	[SerializeField] private AirFoilCurve m_Curve;
	[SerializeField] private string m_CurrentFilePath = string.Empty;
	public override void Start()
	{
		base.Start();
		FileBrowserDialog.submitClicked += new UnityEngine.Events.UnityAction<string>(ClickFileDialogSubmit);
	}

	public override void OnDestroy()
	{
		FileBrowserDialog.submitClicked -= new UnityEngine.Events.UnityAction<string>(ClickFileDialogSubmit);
	}

	private void Update()
	{

	}

	public void ClickOpen()
	{
		try
		{
			{
				ApplicationManager appMgr = ApplicationManager.instance;
				
				string dir = Application.streamingAssetsPath+"/data/";
				
				weldetro.UIStateManager stateMgr = weldetro.UIStateManager.instance;
				if(stateMgr)stateMgr.ShowFileOpenDialog(dir, "*.dat");
			}
		}catch(System.Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	public void ClickSave()
	{
		try
		{
			{
				List<float> data = m_Curve.GetData();
				
				float[] arr = data.ToArray();
				// Four bytes per float; Buffer.BlockCopy copies them raw, in the machine's byte
				// order.
				byte[] bytes = new byte[arr.Length * 4];
				Buffer.BlockCopy(arr, 0, bytes, 0, bytes.Length);

				// Empty until a file has been opened; WriteAllBytes throws on an empty path and
				// the catch logs it.
				string path = m_CurrentFilePath;
				File.WriteAllBytes (path, bytes);
				
			}
		}catch(System.Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	public void ClickReset()
	{
		try
		{
			ApplicationManager appMgr = ApplicationManager.instance;
			if(appMgr)
			{		List<float> data = m_Curve.GetData();

				float[] arr = data.ToArray();
				byte[] bytes = new byte[arr.Length * 4];
				Buffer.BlockCopy(arr, 0, bytes, 0, bytes.Length);

				string path = Application.dataPath+"/../../Data/MainFoil.dat";
				File.WriteAllBytes(path, bytes);
				appMgr.ResetModel();
			}
		}catch(System.Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	public void ClickFileDialogSubmit(string filePath)
	{
		// The event is static and reaches every subscribed panel, so only a visible dialog acts on
		// it.
		if(!dialog.visible)return;
		
		if(filePath.Contains(".dat"))
		{
			m_CurrentFilePath = filePath;
			FileOpen(filePath);
		}
	}

	public void FileOpen(string filePath)
	{
		byte[] bytes = File.ReadAllBytes(filePath);
		// Trailing bytes that do not make a whole float are dropped: 18 bytes give 4 floats.
		float[] arr = new float[bytes.Length/4];
		Buffer.BlockCopy(bytes, 0, arr, 0, arr.Length*4);
		
		m_Curve.SetData( new List<float>(arr) );
		

	}

}

}
