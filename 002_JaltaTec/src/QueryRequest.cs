/*
 * Builds and sends a POST query request. A fixed first parameter is followed by the required
 * Version and Source and then every optional property that is set. After the base Execute
 * succeeds, an integer result field is parsed into ResultCode, and its value is never treated as
 * an error here.
 */
using System;
using System.Xml;

internal class QueryRequest : RequestBase2
{
  /// <summary>
  /// Written by TryGetInt during Execute and exposed read-only through ResultCode.
  /// </summary>
  private int resultCode;

  public QueryRequest(string name) : base(name, HttpMethod.Post)
  {
  } // end constructor

  public override bool Execute()
  {
    // This fixed pair is added before any validation, so it is present even when the checks below
    // fail.
    Parameters.Add(Strings.GetString(87931), Strings.GetString(87923));

    // The default Version of 0 is rejected, so callers must set it to at least 1.
    if (Version < 1)
    {
      LastError = new ArgumentException(Strings.GetString(87182));
      return false;
    }
    Parameters.Add(Strings.GetString(87214), XmlConvert.ToString(Version));

    // Source is required; null or empty sets LastError and stops the request before anything is
    // sent.
    if (string.IsNullOrEmpty(Source))
    {
      LastError = new ArgumentException(Strings.GetString(87200));
      return false;
    }
    Parameters.Add(Strings.GetString(87261), Source);

    if (!string.IsNullOrEmpty(Culture)) Parameters.Add(Strings.GetString(87259), Culture);
    // Limit is sent only when it is positive, so the default of 0 leaves the parameter out.
    if (Limit > 0) Parameters.Add(Strings.GetString(87279), XmlConvert.ToString(Limit));
    // Each optional string is added only when it is not empty, which is the default, so unset
    // properties are left out of the request.
    if (!string.IsNullOrEmpty(Filter)) Parameters.Add(Strings.GetString(87293), Filter);
    if (!string.IsNullOrEmpty(SortOrder)) Parameters.Add(Strings.GetString(87287), SortOrder);
    if (!string.IsNullOrEmpty(Notes)) Parameters.Add(Strings.GetString(87054), Notes);
    if (!string.IsNullOrEmpty(Owner)) Parameters.Add(Strings.GetString(87041), Owner);
    if (!string.IsNullOrEmpty(Region)) Parameters.Add(Strings.GetString(87064), Region);
    if (!string.IsNullOrEmpty(Category)) Parameters.Add(Strings.GetString(87063), Category);
    if (!string.IsNullOrEmpty(Label)) Parameters.Add(Strings.GetString(87077), Label);
    if (!string.IsNullOrEmpty(Prefix)) Parameters.Add(Strings.GetString(87102), Prefix);
    if (!string.IsNullOrEmpty(Suffix)) Parameters.Add(Strings.GetString(87094), Suffix);
    if (!string.IsNullOrEmpty(Comment)) Parameters.Add(Strings.GetString(87116), Comment);
    if (!string.IsNullOrEmpty(Group)) Parameters.Add(Strings.GetString(87109), Group);
    if (!string.IsNullOrEmpty(Channel)) Parameters.Add(Strings.GetString(87105), Channel);
    if (!string.IsNullOrEmpty(Tags)) Parameters.Add(Strings.GetString(87133), Tags);
    if (!string.IsNullOrEmpty(Keyword)) Parameters.Add(Strings.GetString(87129), Keyword);
    if (!string.IsNullOrEmpty(Alias)) Parameters.Add(Strings.GetString(87125), Alias);
    if (!string.IsNullOrEmpty(Reference)) Parameters.Add(Strings.GetString(87121), Reference);
    if (!string.IsNullOrEmpty(Signature)) Parameters.Add(Strings.GetString(87151), Signature);

    if (!base.Execute())
    {
      return false;
    }
    // Only a missing or unparseable result sets hit to 8. Any parsed value, including a nonzero
    // one, counts as success for callers to inspect.
    if (!TryGetInt(Strings.GetString(87141), out resultCode))
    {
      hit = 8;
      return false;
    }
    return true;
  } // end method Execute

  public int Version { get; set; }

  public string Culture { get; set; } = "";

  public int Limit { get; set; }

  public string Source { get; set; } = "";

  public string Filter { get; set; } = "";

  public string SortOrder { get; set; } = "";

  public string Notes { get; set; } = "";

  public string Owner { get; set; } = "";

  public string Region { get; set; } = "";

  public string Category { get; set; } = "";

  public string Label { get; set; } = "";

  public string Prefix { get; set; } = "";

  public string Suffix { get; set; } = "";

  public string Comment { get; set; } = "";

  public string Group { get; set; } = "";

  public string Channel { get; set; } = "";

  public string Tags { get; set; } = "";

  public string Keyword { get; set; } = "";

  public string Alias { get; set; } = "";

  public string Reference { get; set; } = "";

  public string Signature { get; set; } = "";

  public int ResultCode
  {
    get { return resultCode; }
  }
} // end class
