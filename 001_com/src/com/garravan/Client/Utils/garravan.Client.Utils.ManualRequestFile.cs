namespace com.garravan.Client.Utils
{
    using System;
    using System.Text;
    using System.IO;
    
    /// <summary>
    /// Manual Request class that represents the HTML that contains paired license request and response data.
    /// </summary>
    /// <remarks></remarks>
    public class ManualRequestFile
    {
        //Data
        private string requestData = string.Empty;
        
        private string requestFilePath = string.Empty;
        
        private string requestFormUrl = pg.kqn(83288);
        
        /// <summary>
        /// Both markup fields are built once per instance at construction and can be replaced
        /// through the virtual properties.
        /// </summary>
        private string markupTop = BuildMarkupTop();
        
        private string markupBottom = BuildMarkupBottom();
        /// <summary>
        /// Manual Request class that represents the HTML that contains paired license request and response data.
        /// </summary>
        /// <param name="requestData">The data to include in the request which is calculated from encodeRequest() functions.</param>
        /// <param name="requestFilePath">The file path of the manual request including the filename and extension.</param>
        public ManualRequestFile(string requestData, string requestFilePath)
        {
            this.RequestData = requestData;
            this.RequestFilePath = requestFilePath;
        }
        /// <summary>
        /// Saves the file to the requestFilePath specified via contruction or property.
        /// </summary>
        /// <remarks></remarks>
        public void Save()
        {
            // Save overwrites any existing file at the path with the full HTML.
            System.IO.File.WriteAllText(this.RequestFilePath, this.ToString());
        }
        /// <summary>
        /// Returns the html representation of the request including the MarkupTop, FormMarkup, and MarkupBottom properties combined together.
        /// </summary>
        /// <returns>Returns the generated HTML markup</returns>
        public override string ToString()
        {
            // The page is assembled in order: top markup, then the form, then bottom markup.
            return String.Format(pg.kqn(83353), this.MarkupTop, this.FormMarkup, this.MarkupBottom);
        }
        /// <summary>
        /// The data to include in the request which is calculated from encodeRequest() functions.
        /// </summary>
        public string RequestData
        {
            get
            {
                return this.requestData;
            }
            set
            {
                this.requestData = value;
            }
        }
        /// <summary>
        /// The file path of the manual request including the filename and extension.
        /// </summary>
        public string RequestFilePath
        {
            get
            {
                return this.requestFilePath;
            }
            set
            {
                this.requestFilePath = value;
            }
        }
        /// <summary>
        /// Returns the markup at the top of the manual request.
        /// </summary>
        public virtual string MarkupTop
        {
            get
            {
                return this.markupTop;
            }
            set
            {
                this.markupTop = value;
            }
        }
        /// <summary>
        /// Returns the markup at the bottom of the manual request.
        /// </summary>
        public virtual string MarkupBottom
        {
            get
            {
                return this.markupBottom;
            }
            set
            {
                this.markupBottom = value;
            }
        }
        /// <summary>
        /// The default URL to receive the manual request.
        /// </summary>
        public virtual string RequestFormUrl
        {
            get
            {
                return this.requestFormUrl;
            }
            set
            {
                this.requestFormUrl = value;
            }
        }
        /// <summary>
        /// Returns the built request including all properties (except MarkupTop and MarkupBottom) combined together.
        /// </summary>
        protected virtual string FormMarkup
        {
            get
            {
                System.Text.StringBuilder stb = new System.Text.StringBuilder();
                stb.AppendLine(pg.kqn(83347) + RequestFormUrl + pg.kqn(83440));
                // Request data is encoded before being placed in the markup. A null RequestData
                // throws here.
                stb.AppendLine(pg.kqn(83419) + EncodeFormValue(this.requestData) + pg.kqn(83043));
                stb.AppendLine(pg.kqn(83063));
                stb.AppendLine(pg.kqn(83109));
                return stb.ToString();
            }
        }
        
        private static string EncodeFormValue(string value)
        {
            // The three replacements run in sequence, so the first one must be the escape
            // character itself, or later output would be re-escaped.
            return value.Replace(pg.kqn(83133), pg.kqn(83135)).Replace(pg.kqn(83125), pg.kqn(83127)).Replace(pg.kqn(83084), pg.kqn(83099));
        }

        private static string BuildMarkupTop()
        {
            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            stb.AppendLine(pg.kqn(84794));
            stb.AppendLine(pg.kqn(84762));
            stb.AppendLine(pg.kqn(84822));
            stb.AppendLine(pg.kqn(84909));
            stb.AppendLine(pg.kqn(84879));
            stb.AppendLine(pg.kqn(84958));
            stb.AppendLine(pg.kqn(84514));
            stb.AppendLine(pg.kqn(84533));
            stb.AppendLine(pg.kqn(84591));
            stb.AppendLine(pg.kqn(84592));
            stb.AppendLine(pg.kqn(84558));
            stb.AppendLine(pg.kqn(84547));
            stb.AppendLine(pg.kqn(84671));
            stb.AppendLine(pg.kqn(84628));

            stb.AppendLine(""); // Extra line

            stb.AppendLine(pg.kqn(84689));
            stb.AppendLine(pg.kqn(84279));
            stb.AppendLine(pg.kqn(84246));
            stb.AppendLine(pg.kqn(84328));
            stb.AppendLine(pg.kqn(84350));
            stb.AppendLine(pg.kqn(84342));
            stb.AppendLine(pg.kqn(84301));
            return stb.ToString();

        }

        private static string BuildMarkupBottom()
        {
            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            stb.AppendLine(pg.kqn(84369));
            stb.AppendLine(pg.kqn(84457));
            return stb.ToString();
        }
    }
}
