namespace Core.IO;

using System;
using System.IO;
using System.Text;

public class PathEx
{
	public static string GetTempFileName()
		=> GetTempFileName( ".tmp" );

	/// <summary>
	/// Constructs a temp path subdirectory and file name with specified extension.
	/// </summary>
	/// <param name="extension">The extension for the file name. May have leading period on it.</param>
	/// <returns>A Temp path file name with extension in RenraNex subdirectory.</returns>
	public static string GetTempFileName( string extension )
	{
		// extension[0] throws on an empty string; a leading period is added only when it is
		// missing.
		if( extension[0] != '.' )
			extension = "." + extension;

		var sb = new StringBuilder();
		sb.Append( Path.GetTempPath() );
		sb.Append( "RenraNex\\" );
		sb.Append( Guid.NewGuid().ToString() + extension );

		var path = sb.ToString();

		// Creates the dir on first use only. Don't do this too often for speed.
		if( !__tempPathChecked )
		{
			ValidateAndCreate( path );
			__tempPathChecked = true;
		}
		return path;
	}

	public static string GetTempFileName( string relativePath, string extension )
	{
		if( extension[0] != '.' )
			extension = "." + extension;

		// Separators are hard-coded as backslashes, so the path is only well-formed where that is
		// the directory separator.
		if( relativePath.StartsWith( "\\" ) )
			relativePath = relativePath.Substring( 1 );

		if( !relativePath.EndsWith( "\\" ) )
			relativePath += "\\";

		var sb = new StringBuilder();
		sb.Append( Path.GetTempPath() );
		sb.Append( "RenraNex\\" );
		sb.Append( relativePath );
		sb.Append( Guid.NewGuid().ToString() + extension );

		var path = sb.ToString();

		// The subdirectory can differ from call to call, so it is checked each time.
		ValidateAndCreate( path );
		return path;
	}

	/// <summary>
	/// Unlike GetTempFileName, this neither adds a unique name nor creates the directory.
	/// </summary>
	public static string MakeTempFileName( string relativeFileName )
	{
		return
			string.Format( "{0}RenraNex\\{1}",
						   Path.GetTempPath(),
						   relativeFileName );
	}

	public static bool IsExtensionIn( string path, string[] extensions )
	{
		bool inList = false;
		foreach( var e in extensions )
		{
			// Compared without the leading period, so the list should hold entries like "jpg", not
			// ".jpg".
			if( e.Equals( GetExtensionOnly( path ), StringComparison.InvariantCultureIgnoreCase ) )
			{
				inList = true;
				break;
			}
		}

		return inList;
	}

	// Returns drive from path if it exists or returns an empty string ("")
	// Returns "d:", for example
	public static string GetDrive( string path )
	{
		string drive = "";
		// Length must exceed 2, so a bare "d:" returns an empty string.
		if( path.Length > 2 && path[1] == System.IO.Path.VolumeSeparatorChar )
		{
			drive = path.Substring( 0, 2 );
		}

		return ( drive );
	}

	// Returns the directory portion of a path with " d:" trimmed off the beginning.
	// Always leaves the directory with a trailing directory separator ( d:\myfiles\ ),
	//	even if none exists on the end of the directory.
	public static string GetDirectoryName( string path )
	{
		var directory = System.IO.Path.GetDirectoryName( path );
		// Drive detection only looks at a two-character prefix; UNC paths keep their prefix.
		if( path.Length > 2 && path[1] == System.IO.Path.VolumeSeparatorChar )
			directory = directory.Remove( 0, 2 );

		// An empty result, e.g. for a file name with no directory, stays empty with no separator
		// added.
		if( directory.Length > 0 && directory[ ^1 ] != System.IO.Path.DirectorySeparatorChar )
			directory += System.IO.Path.DirectorySeparatorChar;

		return ( directory );
	}

	// Gets the directory part of the path WITH the drive part on it.
	// Always leaves the directory with a trailing directory separator ( d:\myfiles\ ),
	//	even if none exists on the end of the directory.
	public static string GetDriveAndDirectoryName( string path )
	{
		var directory = System.IO.Path.GetDirectoryName( path );

		if( directory.Length > 0 && directory[ ^1 ] != System.IO.Path.DirectorySeparatorChar )
			directory += System.IO.Path.DirectorySeparatorChar;

		return ( directory );
	}

	public static string GetExtensionOnly( string fileName )
	{
		string extension = System.IO.Path.GetExtension( fileName );
		if( extension.Length > 0 && extension[ 0 ] == '.' )
			extension = extension.Substring( 1 );
		return ( extension );
	}

	public static string MakePath( string drive, string directory, string fileName, string extension )
		=> drive + directory + fileName + extension;

	public static string MakePath( string path )
	{
		// path[^1] throws on an empty string.
		if( path[ ^1 ] != System.IO.Path.DirectorySeparatorChar )
			path += System.IO.Path.DirectorySeparatorChar;
		return path;
	}

	// Does the file already have the extension requested?
	// return true or false.  Checks this way to try and eliminate
	//	upper lower case mismatch problems.
	public static bool HasExtensionName( string fileName, string fileExtension )
		=> string.Compare( System.IO.Path.GetExtension( fileName.ToLower() ), fileExtension.ToLower(), true ) == 0;

	public static string ChangeExtension( string fileName, string extension )
	{
		string dir  = System.IO.Path.GetDirectoryName( fileName );
		string fn   = System.IO.Path.GetFileNameWithoutExtension( fileName );
		if( extension[ 0 ] != '.' )
			extension = "." + extension;

		if( dir.Length > 0 )
			return ( dir + System.IO.Path.DirectorySeparatorChar + fn + extension );
		else
			return ( fn + extension );
	}


	public static string ChangeFileName( string path, string newFileName )
	{
		string dir  = System.IO.Path.GetDirectoryName( path );
		// Any extension on newFileName is dropped and the original extension is kept.
		string fn   = System.IO.Path.GetFileNameWithoutExtension( newFileName );
		string ext  = System.IO.Path.GetExtension( path );

		if( dir.Length > 0 )
			return ( dir + System.IO.Path.DirectorySeparatorChar + fn + ext );
		else
			return ( fn + ext );
	}


	/// If you have FOO.JPG and add the appendInfo "_THUMBNAIL"
	/// then you get FOO_THUMBNAIL.JPG
	/// 
	/// Beware... pathnames are not checked for validity, nor for that matter is the appendInfo
	/// being checked for validity. Essentially you have to know what you are doing. (And you are
	/// not always right...)
	public static string AppendFileName( string fileName, string appendInfo )
		=> ChangeFileName( fileName, System.IO.Path.GetFileNameWithoutExtension( fileName ) + appendInfo );

	public static string ChangeFileNameAndExtension( string path, string newFileName )
	{
		string dir  = System.IO.Path.GetDirectoryName( path );
		string fn   = newFileName;

		if( dir.Length > 0 )
			return ( dir + System.IO.Path.DirectorySeparatorChar + fn );
		else
			return ( fn );
	}

	public static string RemoveExtension( string fileName )
	{
		string dir  = System.IO.Path.GetDirectoryName( fileName );
		string fn   = System.IO.Path.GetFileNameWithoutExtension( fileName );

		if( dir.Length > 0 )
			return ( dir + System.IO.Path.DirectorySeparatorChar + fn );
		else
			return ( fn );
	}

	public static void ValidateAndCreate( string fileName )
	{
		var dir = System.IO.Path.GetDirectoryName( fileName );
		// GetDirectoryName returns null for a root path, so dir.Length would throw when
		// Directory.Exists is false.
		if( !Directory.Exists( dir ) && dir.Length > 0 )
			Directory.CreateDirectory( dir );
	}

	// Returns true if the path is a fully qualified path
	// It is qualified if it has a drive or is a UNC
	public static bool isFullyQualifiedPath( string filePath )
		=> ( filePath.Contains( ":" ) || filePath.Contains( "\\\\" ) );

	public static string ParentFolder( string path )
	{
		if( path.EndsWith( System.IO.Path.DirectorySeparatorChar.ToString() ) )
			path = path.Substring( 0, path.Length - 1 );

		int i = path.LastIndexOf( System.IO.Path.DirectorySeparatorChar );
		// A separator at index 0 is not treated as a boundary, so "\foo" comes back unchanged.
		if( i > 0 )
			path = path.Substring( 0, i );

		return ( path );
	}

	// Converts the specified separator to the Path Directory separator for the os
	public static string ConvertPathSeparatorFrom( string path, char mySeparator )
	{
		path = path.Replace( mySeparator, System.IO.Path.DirectorySeparatorChar );
		return ( path );
	}

	static bool __tempPathChecked = false;

	/// <summary>
	/// The period is stripped too, so "a.txt" becomes "atxt"; extensions do not survive.
	/// </summary>
	static string[] __IllegalFilenamePatterns = { "?", "*", ":", ".", "\\", "/", "[", "]" };

	public static string FileNameFix( string possiblyIllegalFilename )
	{
		string result = possiblyIllegalFilename;
		foreach( var pattern in __IllegalFilenamePatterns )
		{
			if( result.Contains( pattern ) )
			{
				result = result.Replace( pattern, "" );
			}
		}

		result = result.Trim();

		return ( result );
	}

	/// <summary>
	/// Deletes the temp file on Dispose if it exists; the file itself is never created here.
	/// </summary>
	public class UseTempFileName
		: Using
	{
		public string FileName { get; set; }
		public UseTempFileName()
			: base()
		{
			FileName = PathEx.GetTempFileName();
			// Reads FileName at disposal time, so reassigning the property changes which file gets
			// deleted.
			_end = () =>
			{
				if( FileName != null && File.Exists( FileName ) )
				{
					File.Delete( FileName );
				}
			};
		}

		public UseTempFileName( string extension )
			: base()
		{
			FileName = PathEx.GetTempFileName( extension );
			_end = () =>
			{
				if( FileName != null && File.Exists( FileName ) )
				{
					File.Delete( FileName );
				}
			};
		}

		public UseTempFileName( string relativePath, string extension )
			: base()
		{
			FileName = PathEx.GetTempFileName( relativePath, extension );
			_end = () =>
			{
				if( FileName != null && File.Exists( FileName ) )
				{
					File.Delete( FileName );
				}
			};
		}
	}
}
