namespace Dalvotra.Smtp_mailer{
	/// <summary>
	/// Logs the results of parsing HTML
	/// </summary>
	public class HTMLReaderLogWriter:System.IO.StringWriter{
		/// <summary>
		/// The total number of failed parse_actions
		/// </summary>
		public int Failures=0;
		/// <summary>
		/// the total number of successful parse-actions
		/// </summary>
		public int Successes=0;
		/// <summary>
		/// Determines if parsing the html was completed
		/// </summary>
		internal bool _ParseCompleted=true;
		/// <summary>
		/// Determines if a major error has occured during parsing
		/// </summary>
		internal bool _CatastrophicFailure=false;
		/// <summary>
		/// Do we want to log the successes?
		/// </summary>
		public bool LogSuccesses=false;
		/// <summary>
		/// Do we want to log the failures?
		/// </summary>
		public bool LogFailures=false;
		/// <summary>
		/// Determines if parsing the html was completed
		/// </summary>
		public bool ParseCompleted{
			// This starts as true and nothing in the class changes it; other code in the assembly
			// can set it through the internal field.
			get{return this._ParseCompleted;}
		}
		/// <summary>
		/// Determines if a major error has occured during parsing
		/// </summary>
		public bool CatastrophicFailure{
			get{return this._CatastrophicFailure;}
		}
		internal void LogSuccess(string message){
			this.Successes++;
			// Every success is counted and written to the log whether or not LogSuccesses is set.
			this.WriteLine("\tSuccess;{0}",message);
		}
		internal void LogFailure(string message){
			this.Failures++;
			this.WriteLine("\tFailure;{0}",message);
		}
		/// <summary>
		/// Prints some statistics
		/// </summary>
		/// <returns></returns>
		public override string ToString(){
			// The log text is the summary followed by every line written by LogSuccess and
			// LogFailure.
			return string.Format("\r\nCatastrophic failure: {0}\r\nParsing of html completed: {1}\r\nSuccessful actions: {2}\r\nfailed actions: {3}\r\nactions:\r\n{4}\r\n",this.CatastrophicFailure,this.ParseCompleted,this.Successes,this.Failures,base.ToString());
		}
		/// <summary>
		/// The log
		/// </summary>
		public string Message{
			get{
				// Same text as ToString.
				return this.ToString();
			}
		}
	}
	/// <summary>
	/// Contains options/flags for parsing HTML
	/// </summary>
	public class HTMLReaderOptions{
		/// <summary>
		/// Determines if the HTML download retrieves the images from the server
		/// </summary>
		public bool IncludeImages;

		/// <summary>
		/// Determines if the HTML download retrieves the external scripts from the server
		/// </summary>
		public bool IncludeExternalScripts;
		
		/// <summary>
		/// Determines if the HTML download retrieves the external style sheets from the server
		/// </summary>
		public bool IncludeExternalStyleSheets;

		/// <summary>
		/// Determines if the HTML download changes all links to their absolute URL-equivalents
		/// </summary>
		public bool MakeLinksAbsolute;
		/// <summary>
		/// Contains the default options, if no options are passed to objects using this object
		/// </summary>
		private static HTMLReaderOptions _Default=DontParse;

		/// <summary>
		/// The options for the logwriter
		/// </summary>
		private HTMLReaderLogWriter _Log=new HTMLReaderLogWriter();

		/// <summary>
		/// The standard constructor
		/// </summary>
		/// <param name="includeImages"></param>
		/// <param name="includeExternalScripts"></param>
		/// <param name="includeExternalStylesheets"></param>
		/// <param name="makeLinksAbsolute"></param>
		public HTMLReaderOptions(bool includeImages,bool includeExternalScripts,bool includeExternalStylesheets,bool makeLinksAbsolute){
			this.IncludeImages=includeImages;
			this.IncludeExternalScripts=includeExternalScripts;
			this.IncludeExternalStyleSheets=includeExternalStylesheets;
			this.MakeLinksAbsolute=makeLinksAbsolute;
		}

		/// <summary>
		/// Determines if we need to do any parsing at all
		/// </summary>
		public bool Parse{
			get{
				// True if any single option is on, so only DontParse, or its equivalent, skips
				// parsing.
				return (this.IncludeImages || this.IncludeExternalStyleSheets || this.IncludeExternalScripts || this.MakeLinksAbsolute);
			}
		}

		/// <summary>
		/// The timeout for parsing in seconds
		/// </summary>
		public int ParseTimeout=1000;

		/// <summary>
		/// Each options instance owns its own log writer, created with the instance.
		/// </summary>
		public HTMLReaderLogWriter Log{
			get{
				return _Log;
			}
		}

		/// <summary>
		/// Gets the "Links only"-options
		/// </summary>
		public static HTMLReaderOptions LinksOnly{
			get{
				// Each preset getter returns a new instance, so changing one does not affect later
				// reads.
				return new HTMLReaderOptions(false,false,false,true);
			}
		}

		/// <summary>
		/// Gets the "Don't parse" options
		/// </summary>
		public static HTMLReaderOptions DontParse{
			get{
				return new HTMLReaderOptions(false,false,false,false);
			}
		}

		/// <summary>
		/// Gets the "Images only"-options
		/// </summary>
		public static HTMLReaderOptions ImagesOnly{
			get{
				return new HTMLReaderOptions(true,false,false,false);
			}
		}

		/// <summary>
		/// Gets or sets the default HTML Options to apply when nothing else is set
		/// </summary>
		public static HTMLReaderOptions Default{
			get{
				// The default is one shared instance that starts as DontParse, so changes to its
				// fields, or its log, are seen by every caller using Default.
				return _Default;
			}
			set{
				_Default=value;
			}
		}

		/// <summary>
		/// Gets the "Include everything"-options
		/// </summary>
		public static HTMLReaderOptions IncludeEverything{
			get{
				return new HTMLReaderOptions(true,true,true,true);
			}
		}
	}
}
