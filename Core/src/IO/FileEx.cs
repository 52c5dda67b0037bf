/*
 * Static file helpers for attributes, size, text reading and finding a file in an ancestor
 * directory. ResolveFileUpPath uses PathEx to split the starting path, then probes upward one
 * level at a time.
 */
namespace Core.IO;

using System;
using System.IO;
using Core.Extensions;

public class FileEx
{
	public static void AttributesSet( string fileName, FileAttributes fa )
	{
		var fas = File.GetAttributes( fileName );
		fas |= fa;   // include any existing attributes that are already set
		File.SetAttributes( fileName, fas );
	}

	public static void AttributesClear( string fileName, FileAttributes fa )
	{
		var fas = File.GetAttributes( fileName );
		// It only writes when at least one requested bit is set. For example, clearing ReadOnly
		// from ReadOnly|Archive leaves Archive.
		if( ( fas & fa ) > 0 )
		{
			fas &= ~fa;
			File.SetAttributes( fileName, fas );
		}
	}

	public static FileAttributes AttributesGet( string fileName )
	{
		return File.GetAttributes( fileName );
	}

	// Returns the size of the specified file
	public static long Size( string fileName )
	{
		var fi = new FileInfo( fileName );
		return fi.Length;
	}

	public static string ResolveFileUpPath( string myPath, string fileName )
	{
		string found = "";

		var dir = myPath;

		dir = PathEx.GetDriveAndDirectoryName( dir );
		int levels = PathEx.GetDirectoryName( dir ).SectionCount( Path.DirectorySeparatorChar ) - 2;

		string up;

		string fullname = "";
		for( int i = 0; i < levels; i++ )
		{
			up = "";
			for( int j = 0; j < i; j++ )
				up += "..\\";

			fullname = Path.Combine( dir, up );
			fullname = Path.GetFullPath( fullname );

			// GetFullPath keeps the trailing separator, so plain concatenation forms the file
			// path. The first match, searching from dir outward, wins; if nothing matches, the
			// result is an empty string.
			if( File.Exists( fullname + fileName ) )
			{
				found = fullname;
				break;
			}
		}

		return ( found );
	}

	public static string ReadTextFile( string fileName )
	{        
		string s = null;

		try
		{
            // FileShare.ReadWrite lets this read a file that another process still has open for
            // writing. Any failure returns null instead of throwing.
            using( var fs = File.Open( fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) )
			using( var sr = new StreamReader( fs ) )
				s = sr.ReadToEnd();
		}
		catch( Exception e )
		{
		}

		return s;
	}
}
