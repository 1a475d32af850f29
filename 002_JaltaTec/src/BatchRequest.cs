/*
 * Builds and sends a POST batch request, then checks the integer status the server returns. It
 * first checks BatchId and Name and adds them, then adds each optional text property that is not
 * empty, then a 32-character flag string. After that it calls the base Execute and reads a status
 * field from the response. Bad input sets LastError, while a missing or nonzero status is stored
 * in hit.
 */
using System;
using System.Text;
using System.Xml;

internal class BatchRequest : RequestBase2
{
  public BatchRequest(string name) : base(name, HttpMethod.Post)
  {
  } // end constructor

  public override bool Execute()
  {
    // The default BatchId of 0 fails this check, so it must be set to at least 1 before calling
    // Execute.
    if (BatchId < 1)
    {
      LastError = new ArgumentException(Strings.GetString(87158));
      return false;
    }
    Parameters.Add(Strings.GetString(87446), XmlConvert.ToString(BatchId));

    if (string.IsNullOrEmpty(Name))
    {
      LastError = new ArgumentException(Strings.GetString(87464));
      return false;
    }
    Parameters.Add(Strings.GetString(87502), Name);

    // The optional properties default to empty strings, so any that are never assigned are left
    // out of the request.
    if (!string.IsNullOrEmpty(Description)) Parameters.Add(Strings.GetString(87489), Description);
    if (!string.IsNullOrEmpty(Notes)) Parameters.Add(Strings.GetString(87509), Notes);
    if (!string.IsNullOrEmpty(Sender)) Parameters.Add(Strings.GetString(87535), Sender);
    if (!string.IsNullOrEmpty(Recipient)) Parameters.Add(Strings.GetString(87526), Recipient);
    if (!string.IsNullOrEmpty(Subject)) Parameters.Add(Strings.GetString(87545), Subject);
    if (!string.IsNullOrEmpty(Body)) Parameters.Add(Strings.GetString(87536), Body);
    if (!string.IsNullOrEmpty(Header)) Parameters.Add(Strings.GetString(87311), Header);
    if (!string.IsNullOrEmpty(Footer)) Parameters.Add(Strings.GetString(87301), Footer);
    if (!string.IsNullOrEmpty(Priority)) Parameters.Add(Strings.GetString(87326), Priority);
    if (!string.IsNullOrEmpty(Category)) Parameters.Add(Strings.GetString(87318), Category);
    if (!string.IsNullOrEmpty(Tag)) Parameters.Add(Strings.GetString(87340), Tag);
    if (!string.IsNullOrEmpty(Checksum)) Parameters.Add(Strings.GetString(87336), Checksum);

    // The loop runs from position 32 down to 1, so the last character stands for IsPrimary, the
    // one before it for IsSecondary and the third from the end for IsArchived. For example, with
    // only IsPrimary set, the string is 31 unset markers followed by one set marker.
    StringBuilder flags = new StringBuilder();
    for (int position = 32; position > 0; position--)
    {
      bool isSet = (position == 1 && IsPrimary) || (position == 2 && IsSecondary) || (position == 3 && IsArchived);
      flags.Append(isSet ? Strings.GetString(87334) : Strings.GetString(87328));
    }
    Parameters.Add(Strings.GetString(87330), flags.ToString());

    if (!base.Execute())
    {
      return false;
    }

    int status = 0;
    // A status that is missing or cannot be parsed records 8 in hit. A nonzero status is copied
    // into hit as it stands, so only 0 counts as success.
    if (!TryGetInt(Strings.GetString(87352), out status))
    {
      hit = 8;
      return false;
    }
    if (status != 0)
    {
      hit = status;
      return false;
    }
    return true;
  } // end method Execute

  public int BatchId { get; set; }

  public string Name { get; set; }

  public string Description { get; set; } = "";

  public string Notes { get; set; } = "";

  public string Sender { get; set; } = "";

  public string Recipient { get; set; } = "";

  public string Subject { get; set; } = "";

  public string Body { get; set; } = "";

  public string Header { get; set; } = "";

  public string Footer { get; set; } = "";

  public string Priority { get; set; } = "";

  public string Category { get; set; } = "";

  public string Tag { get; set; } = "";

  public string Checksum { get; set; } = "";

  public bool IsPrimary { get; set; }

  public bool IsSecondary { get; set; }

  public bool IsArchived { get; set; }
} // end class
