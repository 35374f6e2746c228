/*
 * Renders the page at a URI to a PDF by running phantomJS.exe with rasterize.js and reading the
 * written file back as bytes. The constructor fixes the tool folder and the output folder. The
 * tool folder is also the working directory, so the relative script name resolves there. Render
 * builds the command line with QuoteArgument, waits for the process to exit, then reads the
 * output; any failure is rethrown as SelbeLixOpError.
 */
namespace SelbeLix.Billing.PdfRenderer {

    public class PdfRenderer {

        private readonly string phantomJSToolFolderPath;
        private readonly string outputFolderPath;


        // -------------------------------------------------------------------
        public PdfRenderer( string phantomJSToolFolderPath, string outputFolderPath) {
            this.phantomJSToolFolderPath = phantomJSToolFolderPath;
            this.outputFolderPath        = outputFolderPath;
        }


        // -------------------------------------------------------------------
        public byte[] Render( string uriToLoad, string outputFileName) {

            // run phantom JS to produce the output pdf file
            var execFullPath = System.IO.Path.Combine( this.phantomJSToolFolderPath, "phantomJS.exe");

            var outFilePath = System.IO.Path.Combine( this.outputFolderPath, outputFileName);

            // Quoting keeps spaces or quotes in the URI or path from splitting them into extra
            // arguments.
            var arguments = "rasterize.js " + QuoteArgument( uriToLoad) + " " + QuoteArgument( outFilePath);

            var processInfo = new System.Diagnostics.ProcessStartInfo() {
                FileName         = execFullPath,
                Arguments        = arguments,
                WorkingDirectory = this.phantomJSToolFolderPath,
                UseShellExecute  = false,
                Verb             = "runas",
                CreateNoWindow   = true           // otherwise a temp console window briefly shows up
            };

            try {

                var process = System.Diagnostics.Process.Start( processInfo);

                // Reading before exit could find a missing or partly written file.
                process.WaitForExit();

                return System.IO.File.ReadAllBytes(outFilePath);
            }
            catch( System.Exception exp) {
                // Only the message survives; the original exception type and stack trace are
                // dropped.
                throw new SelbeLix.WAP.Common.SelbeLixOpError( exp.Message);
            }
        }


        // -------------------------------------------------------------------
        private static string QuoteArgument( string value) {

            // Applies Windows command-line escaping. Runs of backslashes are held back and doubled
            // only before a quote, which also gets its own backslash. For example, a\"b becomes
            // "a\\\"b". A null value yields "".
            var builder = new System.Text.StringBuilder( "\"");

            if( value != null) {

                var backslashes = 0;

                foreach( var ch in value) {

                    if( ch == '\\') {
                        backslashes++;
                    }
                    else if( ch == '"') {
                        builder.Append( '\\', backslashes * 2 + 1);
                        builder.Append( '"');
                        backslashes = 0;
                    }
                    else {
                        builder.Append( '\\', backslashes);
                        builder.Append( ch);
                        backslashes = 0;
                    }
                }

                // Trailing backslashes are doubled so they don't escape the closing quote. For
                // example, C:\out\ becomes "C:\out\\".
                builder.Append( '\\', backslashes * 2);
            }

            builder.Append( '"');

            return builder.ToString();
        }

    } // PdfRenderer

} // ns
