// Stand-in for Photon PUN's PhotonStream (PUN not in this repository).
using System.Collections.Generic;
using UnityEngine;

/// <summary>The values of one OnPhotonSerializeView: written in order, read back in the same order.</summary>
public class PhotonStream
{
	readonly bool write;
	readonly List<object> writeData;
	readonly object[] readData;
	int currentItem;

	public PhotonStream(bool write, object[] incomingData)
	{
		this.write = write;
		if (write)
			writeData = new List<object>();
		else
			readData = incomingData ?? new object[0];
	}

	public bool isWriting
	{
		get { return write; }
	}

	public bool isReading
	{
		get { return !write; }
	}

	public int Count
	{
		get { return write ? writeData.Count : readData.Length; }
	}

	public void SendNext(object obj)
	{
		if (!write)
		{
			Debug.LogError("Error: you cannot write/send to this stream as it's not writing. Check if you are writing or reading with the isWriting property.");
			return;
		}
		writeData.Add(obj);
	}

	public object ReceiveNext()
	{
		if (write)
		{
			Debug.LogError("Error: you cannot read this stream that you are writing!");
			return null;
		}
		object obj = readData[currentItem];
		currentItem++;
		return obj;
	}

	public object[] ToArray()
	{
		return write ? writeData.ToArray() : readData;
	}

	void Next<T>(ref T value)
	{
		if (write)
			writeData.Add(value);
		else if (readData.Length > currentItem)
		{
			value = (T)readData[currentItem];
			currentItem++;
		}
	}

	public void Serialize(ref bool myBool) { Next(ref myBool); }
	public void Serialize(ref int myInt) { Next(ref myInt); }
	public void Serialize(ref short value) { Next(ref value); }
	public void Serialize(ref char value) { Next(ref value); }
	public void Serialize(ref float obj) { Next(ref obj); }
	public void Serialize(ref string value) { Next(ref value); }
	public void Serialize(ref Vector2 obj) { Next(ref obj); }
	public void Serialize(ref Vector3 obj) { Next(ref obj); }
	public void Serialize(ref Quaternion obj) { Next(ref obj); }
	public void Serialize(ref PhotonPlayer obj) { Next(ref obj); }
}
