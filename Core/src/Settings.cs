/*
 * Holds account settings as public fields serialized to XML. Load deserializes an existing file,
 * or creates one with default values if it is missing. Either way it records the path in FilePath,
 * which is excluded from the XML, so Save can rewrite the same file later.
 */
using System.Text;
using System.Xml.Serialization;
using Core.Extensions;

namespace Core
{
	public class Settings
	{
		public string email = "my_email";
		public string password = "my_pw";
		public string passwordEncrypted = "";
		public string screen_name = "my screenname";
		[XmlIgnore]
		public string FilePath = "";

		public static Settings Load( string fn )
		{
			if( File.Exists( fn ) )
			{
				var serializer = new XmlSerializer( typeof( Settings ) ) ;
				using( var stream = new FileStream( fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite )  )
				{
					var obj = (Settings)serializer.Deserialize( stream );
					obj.FilePath = fn;
					return obj;
				}
			}
			else
			{
				var settings = new Settings(){ FilePath = fn };
				settings.write_xml( fn );
				return settings;
			}
		}

		public void write_xml( string fn )
		{			
			// FilePath is updated even when fn is blank, and in that case nothing is written.
			this.FilePath = fn;
			if( string.IsNullOrWhiteSpace( fn ) ) return;

			var serializer = new XmlSerializer( typeof( Settings ) );

			var dirName = Path.GetDirectoryName( fn );
			if( !string.IsNullOrEmpty( dirName ) )
				Directory.CreateDirectory( dirName );

			// It serializes into a .tmp sibling and flushes it first, so the target is overwritten
			// only by copying a finished document.
			var tmpPath = fn + ".tmp";
			using( var fs = new FileStream( tmpPath, FileMode.Create, FileAccess.Write, FileShare.Read ) )
			using( var writer = new StreamWriter( fs, Encoding.UTF8 ) )
			{
				serializer.Serialize( writer, this );
				writer.Flush();
				fs.Flush( true ); // wait for bytes to actually hit disk
			}
			// now safely swap it in
			File.Copy( tmpPath, fn, overwrite: true );
			File.Delete( tmpPath );
		}

		public void Save()
		{
			if( FilePath.IsNotNullOrEmpty() )
				write_xml( FilePath );
		}
	}
}
