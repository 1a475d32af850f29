/*
 * Sends a GET report request. Pages, Template, Width and Height are checked and added to
 * Parameters, then moved into the URL query string before the base Execute runs. The response text
 * is checked for a marker before anything else, and then one required and two optional result
 * fields are read.
 */
using System;
using System.Xml;

internal class ReportRequest : RequestBase2
{
  private int resultCodeA;
  private int resultCodeB;
  private string resultText = "";

  public ReportRequest(string name) : base(name, HttpMethod.Get)
  {
  } // end constructor

  public override bool Execute()
  {
    if (Pages < 1)
    {
      LastError = new ArgumentException(Strings.GetString(87662));
      return false;
    }
    if (string.IsNullOrEmpty(Template))
    {
      LastError = new ArgumentException(Strings.GetString(87950));
      return false;
    }
    if (Width < 1)
    {
      LastError = new ArgumentException(Strings.GetString(87975));
      return false;
    }
    if (Height < 1)
    {
      LastError = new ArgumentException(Strings.GetString(88006));
      return false;
    }

    Parameters.Add(Strings.GetString(88033), XmlConvert.ToString(Pages));
    Parameters.Add(Strings.GetString(88059), Template);
    Parameters.Add(Strings.GetString(87820), XmlConvert.ToString(Width));
    Parameters.Add(Strings.GetString(87818), XmlConvert.ToString(Height));
    // Dpi and Quality are sent only when they are positive; the default of 0 leaves them out.
    if (Dpi > 0)
    {
      Parameters.Add(Strings.GetString(87808), XmlConvert.ToString(Dpi));
    }
    if (Quality > 0)
    {
      Parameters.Add(Strings.GetString(87810), XmlConvert.ToString(Quality));
    }

    // If the URL already contains the first separator, the other separator is used to append the
    // query string, so existing query text is kept.
    if (Url.Contains(Strings.GetString(87825)))
    {
      Url = Url + Strings.GetString(87827) + QueryString;
    }
    else
    {
      Url = Url + Strings.GetString(87825) + QueryString;
    }
    // Parameters is cleared only after QueryString has been read from it and appended to Url.
    Parameters.Clear();

    bool succeeded = base.Execute();
    // The marker check comes before the success check, so a response containing it sets hit to 7
    // even when the base call failed.
    if (ResponseText.Contains(Strings.GetString(87853)))
    {
      hit = 7;
      return false;
    }
    if (!succeeded)
    {
      return false;
    }
    if (!TryGetInt(Strings.GetString(87861), out resultCodeA))
    {
      hit = 8;
      return false;
    }
    // The second code and the text are optional; if they are absent, the request still succeeds.
    TryGetInt(Strings.GetString(87875), out resultCodeB);
    TryGetString(Strings.GetString(87913), out resultText);
    return true;
  } // end method Execute

  public int Pages { get; set; }

  public string Template { get; set; } = "";

  public int Dpi { get; set; }

  public int Quality { get; set; }

  public int Width { get; set; }

  public int Height { get; set; }

  public int ResultCodeA
  {
    get { return resultCodeA; }
  }

  public int ResultCodeB
  {
    get { return resultCodeB; }
  }

  public string ResultText
  {
    get { return resultText; }
  }
} // end class
