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
	public void Serialize(ref float obj) { Next(ref obj); }
	public void Serialize(ref Vector3 obj) { Next(ref obj); }
	public void Serialize(ref Quaternion obj) { Next(ref obj); }
}
