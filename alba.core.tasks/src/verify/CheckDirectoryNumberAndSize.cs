using System;
using System.IO;
using System.Collections;

namespace alba.core.tasks.verify
{
	/// <summary>
	/// task: CheckDirectoryNumberAndSize: Validates data on a directory
	/// </summary>
	/// <example>
	///		Sample: verify the size and file amount in the directory D:\Demo
	///		<code>
	///		
	///		<checkdirectorynumberandsize directory="D:\Demo" directory.min.size="100000" directory.max.size="100000000" min.files="3" />
	///		
	///		</code>
	///	</example>
	public class CheckDirectoryNumberAndSize : ITask 
	{
		public CheckDirectoryNumberAndSize() { }

		/// <summary>
		/// Sizes a directory and its subdirectories and throws if the total bytes or file count
		/// fall outside the given limits. A limit of -1 means that limit is not checked.
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters ) 
		{
			string  directory			= parameters["directory"].ToString();
			Int64   directory_min_size	= -1 ;
			Int64   directory_max_size	= -1 ;
			Int64   min_files			= -1 ;
			Int64	no_files_in_dir     = 0;

			if( parameters["directory.min.size"] != null )
				directory_min_size = Convert.ToInt64(parameters["directory.min.size"].ToString() );

			if( parameters["directory.max.size"] != null )
				directory_max_size = Convert.ToInt64(parameters["directory.max.size"].ToString() );

			if( parameters["min.files"] != null )
				min_files = Convert.ToInt64(parameters["min.files"].ToString() );

			// The directory tree is walked only when at least one limit is set.
			if( directory_min_size != -1 || directory_max_size != -1 || min_files != -1 )
			{
				long size = GetFolderSize( directory, ref no_files_in_dir );

				// The bounds are inclusive. A size equal to min or max passes.
				if( directory_min_size != -1 && directory_min_size > size )
				{
					throw new Exception("Directory " + directory + " is too small, it consists of a total of:" + size + " bytes." );
				}

				if( directory_max_size != -1 && directory_max_size < size )
				{
					throw new Exception("Directory " + directory + " is too large, it consists of a total of: " + size + " bytes." );
				}

				if( min_files != -1 && min_files > no_files_in_dir )
				{
					throw new Exception("Directory " + directory + " has too few files, it consists of a total of: " + no_files_in_dir + " files." ) ;
				}

			}
		}

		/// <summary>
		/// Adds file lengths recursively and adds each file to noFiles, which accumulates across
		/// calls, so the caller must start it at 0. An unreadable subdirectory throws and aborts
		/// the whole check.
		/// </summary>
		private long GetFolderSize( string path, ref long noFiles ) 
		{
			long size=0;
				
			DirectoryInfo di = new DirectoryInfo( path ) ;
			foreach( FileInfo f in di.GetFiles() ) 
			{
				size += f.Length ;
				noFiles++;
			}
				
			foreach( DirectoryInfo f in di.GetDirectories() ) 
			{
				size += GetFolderSize( f.FullName, ref noFiles ) ;
			}

			return size ;
		}
	}

	/// <summary>
	/// task: CheckFileDates: Validated files date value
	/// </summary>
	/// <example>
	///		Sample: This sample make sure a folder contains two or more newer file and six or more older files
	///		<code>
	///		
	///		<checkfiledates directory="d:\Demo" date="2003-06-18" min.older.files="6" min.newer.files="2" />
	///		
	///		</code>
	///	</example>
	public class CheckFileDates : ITask 
	{
		public CheckFileDates() { }

		/// <summary>
		/// Counts files whose last write time is before date as older and the rest as newer, then
		/// checks the optional min and max limits, where -1 means unchecked. The directory
		/// parameter may also name a single file.
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters )  
		{
			string	 directory       = parameters["directory"].ToString();
			// The date is parsed using the current culture, and local times are compared.
			DateTime date            = DateTime.Parse(parameters["date"].ToString());

			int min_older_files      = -1 ;
			int max_older_files      = -1 ;
			int min_newer_files      = -1 ;
			int max_newer_files      = -1 ;

			if( parameters["min.older.files"] != null )
				min_older_files = Convert.ToInt32(parameters["min.older.files"]);
			
			if( parameters["max.older.files"] != null )
				max_older_files = Convert.ToInt32(parameters["max.older.files"]);
			
			if( parameters["min.newer.files"] != null )
				min_newer_files = Convert.ToInt32(parameters["min.newer.files"]);
			
			if( parameters["max.newer.files"] != null )
				max_newer_files = Convert.ToInt32(parameters["max.newer.files"]);

			int		newer_files = 0;
			int		older_files = 0;

			if( File.Exists(directory) )
			{
				FileInfo file = new FileInfo(directory);
				if( file.LastWriteTime < date )
					older_files++;
				else if( file.LastWriteTime >= date )
					newer_files++;
			}
			else
			{
				DirectoryInfo dirinfo = new DirectoryInfo( directory );

				// Only top-level files are counted. Subdirectories are not searched.
				foreach( FileInfo fil in dirinfo.GetFiles() )
				{
					if( fil.LastWriteTime < date )
						older_files++;
					else if( fil.LastWriteTime >= date )
						newer_files++;
				}
			}

			if( min_older_files != -1 && min_older_files > older_files )
			{
				throw new Exception("There are too few old files in: " + directory + ", the total amount is: " + older_files + ", compared with minimum: " + min_older_files  );
			}

			if( max_older_files != -1 && max_older_files < older_files )
			{
				throw new Exception("There are too many old files in: " + directory + ", the total amount is: "  + older_files + ", compared with maximum: "+ max_older_files );
			}

			if( min_newer_files != -1 && min_newer_files > newer_files )
			{
				throw new Exception("There are too few new files in: "  + directory + ", the total amount is: " + newer_files + ", compared with minimum: " + min_newer_files  );
			}

			if( max_newer_files != -1 && max_newer_files < newer_files )
			{
				throw new Exception("There are too many new files in: "  + directory + ", the total amount is: "  + newer_files + ", compared with maximum: "+ max_newer_files );
			}
		}
	}

	/// <summary>
	/// task: GetFileModifiedDate: Retrieve the LastWriteTime from a file provided
	/// </summary>
	/// <example>
	///		Sample: This sample retrieves the LastModified timestamp from file 'D:\test\Test.txt' and saves the value in the global property 'date'
	///		<code>
	///		
	///		<getfilemodifieddate file.fullpath="D:\test\Test.txt" output.value="date" />
	///		
	///		</code>
	///	</example>
	///	
	public class GetFileModifiedDate : ITask 
	{
		public GetFileModifiedDate() { }

		/// <summary>
		/// task: GetFileModifiedDate: Retrive the last write time from a file
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters )  
		{
			string	filename  ;
			string	key       ;

			filename  = parameters["file.fullpath"].ToString();
			FileInfo file = new FileInfo( filename );
			if( file.Exists == true )
			{
				DateTime fileDate = file.LastWriteTime;
				string date = fileDate.ToString("yyyy-MM-dd HH:mm:ss");
				Framework.Utilities.Logging.DefaultLogger.WriteInformation("File modified date/time: " + date.Trim());
				key = parameters["output.value"].ToString();
				GlobalProperties.AddProperty(key, date.Trim());
			}
			else 
				Framework.Utilities.Logging.DefaultLogger.WriteInformation( "File doesn't exist: " + filename );
		}
	}

	/// <summary>
	/// task: FileContains: Retrive the string contains of a file
	/// </summary>
	/// <example>
	///		Sample: This sample validates if a file contains a certain string, if so the global property 'file_contains_string' will be set to true otherwise an exception will be thrown.
	///		<code>
	///		
	///		<filecontains file.fullpath="D:\test\Test.txt" search.string="Failure" Throw.Exception="false" output.value="file_contains_string" />
	///		
	///		</code>
	///	</example>
	public class FileContains : ITask 
	{
		public FileContains() { }

		/// <summary>
		/// Sets the output property to "true" if the file text contains search.string, which is an
		/// ordinal, case-sensitive match under IndexOf(string) with the current culture. Otherwise
		/// it sets "false" and throws, unless Throw.Exception is given with any value other than
		/// "true".
		/// </summary>
		public void Start( Hashtable properties, Hashtable parameters )  
		{
			string	filename		= parameters["file.fullpath"].ToString();
			string	search_string	= parameters["search.string"].ToString();
			string	key			   ;
			// A missing file is handled the same way as a file without the string.
			if( System.IO.File.Exists(filename) )
			{
				StreamReader	reader = new StreamReader(filename);
				string			xmlin  = reader.ReadToEnd() ;
				reader.Close()   ;

				if( xmlin.IndexOf(search_string) >= 0 )
				{
					key = parameters["output.value"].ToString() ;
					GlobalProperties.AddProperty( key, "true" );
					return;
				}
			}

			key = parameters["output.value"].ToString() ;
			GlobalProperties.AddProperty( key, "false" ) ;
			if( parameters["Throw.Exception"] == null || parameters["Throw.Exception"].ToString() == "true" )
			{
				throw new Exception("File " + filename + " doesn't contain string: " + search_string);
			}
		}
	}
}
