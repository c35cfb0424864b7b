// Stands in for the SmartFoxServer 2X client API's data classes, and the binary form that both sides of the stand-in send.
using System;
using System.Collections.Generic;
using System.IO;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data;

/// <summary>A tree of typed values by key.</summary>
public interface ISFSObject
{
	/// <summary>Puts a string.</summary>
	void PutUtfString(string key, string value);
	/// <summary>Gets a string, or null.</summary>
	string GetUtfString(string key);
	/// <summary>Puts a bool.</summary>
	void PutBool(string key, bool value);
	/// <summary>Gets a bool, or false.</summary>
	bool GetBool(string key);
	/// <summary>Puts a byte.</summary>
	void PutByte(string key, byte value);
	/// <summary>Gets a byte, or 0.</summary>
	byte GetByte(string key);
	/// <summary>Gets an int, or 0.</summary>
	int GetInt(string key);
	/// <summary>Gets a long, or 0.</summary>
	long GetLong(string key);
	/// <summary>Puts a float.</summary>
	void PutFloat(string key, float value);
	/// <summary>Gets a float, or 0.</summary>
	float GetFloat(string key);
	/// <summary>Puts bytes.</summary>
	void PutByteArray(string key, ByteArray value);
	/// <summary>Gets bytes, or null.</summary>
	ByteArray GetByteArray(string key);
	/// <summary>Puts an object.</summary>
	void PutSFSObject(string key, ISFSObject value);
	/// <summary>Gets an object, or null.</summary>
	ISFSObject GetSFSObject(string key);
	/// <summary>Gets an array, or null.</summary>
	ISFSArray GetSFSArray(string key);
}

/// <summary>A list of objects.</summary>
public interface ISFSArray
{
	/// <summary>Appends an object.</summary>
	void AddSFSObject(ISFSObject value);
	/// <summary>The number of objects.</summary>
	int Size();
	/// <summary>The object at an index.</summary>
	ISFSObject GetSFSObject(int index);
}

/// <summary>A tree of typed values by key; putting null removes the key.</summary>
public class SFSObject : ISFSObject
{
	// Wire tags are indexes here.
	static readonly Func<BinaryReader, object>[] Readers =
	{
		r => r.ReadString(), r => r.ReadBoolean(), r => r.ReadByte(), r => r.ReadInt32(), r => r.ReadInt64(), r => r.ReadSingle(),
		r => new ByteArray(r.ReadBytes(r.ReadInt32())), Read, SFSArray.Read
	};
	readonly Dictionary<string, object> data = new Dictionary<string, object>();

	/// <inheritdoc/>
	public void PutUtfString(string key, string value) => Put(key, value);
	/// <inheritdoc/>
	public string GetUtfString(string key) => Get<string>(key);
	/// <inheritdoc/>
	public void PutBool(string key, bool value) => Put(key, value);
	/// <inheritdoc/>
	public bool GetBool(string key) => Get<bool>(key);
	/// <inheritdoc/>
	public void PutByte(string key, byte value) => Put(key, value);
	/// <inheritdoc/>
	public byte GetByte(string key) => Get<byte>(key);
	/// <inheritdoc/>
	public int GetInt(string key) => Get<int>(key);
	/// <inheritdoc/>
	public long GetLong(string key) => Get<long>(key);
	/// <inheritdoc/>
	public void PutFloat(string key, float value) => Put(key, value);
	/// <inheritdoc/>
	public float GetFloat(string key) => Get<float>(key);
	/// <inheritdoc/>
	public void PutByteArray(string key, ByteArray value) => Put(key, value);
	/// <inheritdoc/>
	public ByteArray GetByteArray(string key) => Get<ByteArray>(key);
	/// <inheritdoc/>
	public void PutSFSObject(string key, ISFSObject value) => Put(key, value);
	/// <inheritdoc/>
	public ISFSObject GetSFSObject(string key) => Get<ISFSObject>(key);
	/// <inheritdoc/>
	public ISFSArray GetSFSArray(string key) => Get<ISFSArray>(key);

	T Get<T>(string key) => data.TryGetValue(key, out object value) ? (T) value : default;

	void Put(string key, object value)
	{
		if (value == null)
		{
			data.Remove(key);
		}
		else
		{
			data[key] = value;
		}
	}

	// An object of the given pairs.
	internal static SFSObject Of(params (string key, object value)[] pairs)
	{
		SFSObject o = new SFSObject();
		foreach ((string key, object value) in pairs)
		{
			o.Put(key, value);
		}
		return o;
	}

	internal void Write(BinaryWriter w)
	{
		w.Write(data.Count);
		foreach (KeyValuePair<string, object> pair in data)
		{
			w.Write(pair.Key);
			switch (pair.Value)
			{
				case string s: w.Write((byte) 0); w.Write(s); break;
				case bool b: w.Write((byte) 1); w.Write(b); break;
				case byte b: w.Write((byte) 2); w.Write(b); break;
				case int i: w.Write((byte) 3); w.Write(i); break;
				case long l: w.Write((byte) 4); w.Write(l); break;
				case float f: w.Write((byte) 5); w.Write(f); break;
				case ByteArray a: w.Write((byte) 6); w.Write(a.Bytes.Length); w.Write(a.Bytes); break;
				case SFSObject o: w.Write((byte) 7); o.Write(w); break;
				case SFSArray a: w.Write((byte) 8); a.Write(w); break;
				default: throw new InvalidDataException("No wire form for " + pair.Value.GetType());
			}
		}
	}

	internal static SFSObject Read(BinaryReader r)
	{
		SFSObject o = new SFSObject();
		for (int n = r.ReadInt32(); n > 0; n--)
		{
			string key = r.ReadString();
			o.data[key] = Readers[r.ReadByte()](r);
		}
		return o;
	}

	// A frame is the tree's length, then the tree.
	internal void Send(Stream stream)
	{
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		w.Write(0);
		Write(w);
		m.Position = 0;
		w.Write((int) m.Length - 4);
		lock (stream)
		{
			stream.Write(m.ToArray());
		}
	}

	internal static SFSObject Receive(Stream stream)
	{
		BinaryReader r = new BinaryReader(stream);
		int length = r.ReadInt32();
		if (length > 1 << 24)
		{
			throw new InvalidDataException("Frame too long");
		}
		return Read(new BinaryReader(new MemoryStream(r.ReadBytes(length))));
	}
}

/// <summary>A list of objects.</summary>
public class SFSArray : ISFSArray
{
	readonly List<ISFSObject> items = new List<ISFSObject>();

	/// <inheritdoc/>
	public void AddSFSObject(ISFSObject value) => items.Add(value);
	/// <inheritdoc/>
	public int Size() => items.Count;
	/// <inheritdoc/>
	public ISFSObject GetSFSObject(int index) => items[index];

	internal void Write(BinaryWriter w)
	{
		w.Write(items.Count);
		foreach (ISFSObject o in items)
		{
			((SFSObject) o).Write(w);
		}
	}

	internal static SFSArray Read(BinaryReader r)
	{
		SFSArray a = new SFSArray();
		for (int n = r.ReadInt32(); n > 0; n--)
		{
			a.items.Add(SFSObject.Read(r));
		}
		return a;
	}
}
