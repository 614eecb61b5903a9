using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

/// <summary>
/// This is a serialized Dictionary implementation that is backed by two lists.
/// Unity serializes the lists; lookups search the key list and read the value at the same index.
/// </summary>
[Serializable]
public class SerializedDictionary<Key,Value>
{

	/// <summary>
	/// Keys and values stay paired by index, so every change must touch both lists at the same
	/// position.
	/// </summary>
	[SerializeField] List<Key> keys      = new List<Key>();
	[SerializeField] List<Value> values  = new List<Value>();	
	
	public int Count { get { return keys.Count; } }

	/// <summary>
	/// Removing a missing key does nothing.
	/// </summary>
	public void Remove (Key key)
	{
		if( !keys.Contains( key ) )
			return;
		
		var idx = keys.IndexOf( key );
		keys.RemoveAt( idx );
		values.RemoveAt( idx );
	}

	public bool TryGetValue (Key key, out Value value)
	{
		// If the list lengths differ, both lists are wiped, losing every entry, and the lookup
		// reports not found.
		if( keys.Count != values.Count )
		{
			keys.Clear();
			values.Clear();
			value = default(Value);
			return false;
		}

		// Every lookup is a linear scan of the key list.
		if( !keys.Contains( key ) )
		{
			value = default(Value);
			return false;
		}

		var keyIndex = keys.IndexOf( key );
		value = values[keyIndex];
		return true;
	}
	
	/// <summary>
	/// A missing key returns default, which cannot be told apart from a stored default. Unlike
	/// TryGetValue, this does not check the list lengths.
	/// </summary>
	public Value Get (Key key)
	{
		if( !keys.Contains( key ) )
			return default(Value);
		
		var keyIndex = keys.IndexOf( key );
		return values[keyIndex];
	}
	
	public void Set (Key key, Value value)
	{
		// New keys are appended and existing ones are overwritten in place, so keys stay unique.
		if( !keys.Contains( key ) )
		{
			keys.Add( key );
			values.Add( value );
		}
		else
		{
			var keyIndex = keys.IndexOf( key );
			values[keyIndex] = value;
		}
	}

}

/// <summary>
/// Dictionary that maps an int (the character code of the letter) to a Glyph for that character
/// </summary>
[Serializable] public class GlyphDictionary : SerializedDictionary<int, TGlyph> {};

/// <summary>
/// Dictionary that maps a character code (int) to a float (kerning offset) for a given character
/// </summary>
[Serializable] public class KerningDictionary : SerializedDictionary<int, float> {};


/// <summary>
/// This class simply wraps everything into a single package so we can put the glyphs into a dictionary
/// </summary>
[Serializable]
public class TGlyph
{
	public Rect rect;
	public float xOffset;
	public float yOffset;
	public float xAdvance;
	public KerningDictionary kerning; // key is character, value is kerning value for this character pair

	public TGlyph( Rect rect, float xOffset, float yOffset, float xAdvance ) 
	{
		this.rect        = rect;
		this.xOffset     = xOffset;
		this.yOffset     = yOffset;
		this.xAdvance    = xAdvance;
	}

	/// <summary>
	/// Returns 0 when there is no kerning table or no entry for previousChar. TryGetValue resets
	/// the out value to 0 on a miss.
	/// </summary>
	public float GetKerning( int previousChar )
	{
		float kerningValue = 0f;
		if( kerning == null )
			return kerningValue;

		kerning.TryGetValue( previousChar, out kerningValue );
		return kerningValue;
	}

}

/// <summary>
/// Custom Typogenica event that includes information about the click location, which can be used to determine the exact glyph that was clicked on.
/// </summary>
public struct TypogenicGlyphClickEvent
{
	public TypogenicText source;
	public Vector3 point;
	/// <summary>
	/// Position of the clicked glyph within the text.
	/// </summary>
	public int index;

	public TypogenicGlyphClickEvent( TypogenicText clickSource, Vector3 clickPoint, int clickIndex )
	{
		source = clickSource;
		point = clickPoint;
		index = clickIndex;
	}
}
