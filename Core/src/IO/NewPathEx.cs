namespace Core.IO;

using System.IO;

public class NewPathEx
{
	// Creates new path is path is missing
	public static string Verify( string path )
	{
		// Returns the path when it had to be created or is already a directory; a path that
		// exists as a file throws.
		if( !Directory.Exists( path ) )
		{
			Directory.CreateDirectory( path ); // by default it returns a DirectoryInfo
			return ( path );
		}
		else
		{
			FileAttributes attr = File.GetAttributes( path );
			if( !attr.HasFlag( FileAttributes.Directory ) )
				throw new IOException( "Path exists but is not a directory: " + path );
			else
				return ( path );
		}
	}
}
