using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

/// <summary>
/// A check run on a licence after it is loaded (twin: com.garravan.Client.Licensing.SystemValidation).
/// Check and Validate are one method; Error (also read as lxu) holds the outcome of the last run.
/// </summary>
internal abstract class CheckBase
{
	// Each Check call leaves its outcome here.
	internal ErrorInfo hwv = new ErrorInfo(0);

	public abstract bool Check();

	public bool Validate()
	{
		return Check();
	}

	public virtual ErrorInfo Error
	{
		get { return hwv; }
		set { hwv = value; }
	}

	internal ErrorInfo lxu
	{
		get { return Error; }
	}
}

/// <summary>
/// Compares the identifiers in the licence with those of this machine (twin: SystemIdentifierValidation).
/// Attempts is the number of matches required: -1 all, 1 at least one, 0 none.
/// </summary>
internal class ActivationCheck : CheckBase
{
	public const int REQUIRE_EXACT_MATCH = -1;

	// required matches, authorized identifiers (licence), current identifiers (machine)
	internal int lxr = REQUIRE_EXACT_MATCH;
	internal List<LicenseEntry> lxs = new List<LicenseEntry>();
	internal List<LicenseEntry> lxt = new List<LicenseEntry>();

	public ActivationCheck()
	{
	}

	public ActivationCheck(List<LicenseEntry> authorizedIdentifiers, List<LicenseEntry> currentIdentifiers, int requiredMatches)
	{
		lxs = authorizedIdentifiers;
		lxt = currentIdentifiers;
		lxr = requiredMatches;
	}

	public int Attempts
	{
		get { return lxr; }
		set { lxr = value; }
	}

	public override bool Check()
	{
		return ValidateKey(string.Empty);
	}

	public bool ValidateKey(string identifierType)
	{
		// An empty authorized list fails unless no match is required.
		if (lxr != 0 && lxs.Count == 0)
		{
			hwv = new ErrorInfo(9400);
			return false;
		}

		int count = 0;
		int authorizedMatchTypeCount = 0;
		foreach (LicenseEntry id in lxs)
		{
			if (!string.IsNullOrEmpty(identifierType))
				if (id.Kind.Equals(identifierType, StringComparison.Ordinal))
					authorizedMatchTypeCount++;

			foreach (LicenseEntry curId in lxt)
			{
				if (string.IsNullOrEmpty(identifierType) || curId.Kind.Equals(identifierType, StringComparison.Ordinal))
				{
					if (id == curId)
					{
						count++;
						break;
					}
				}
			}
		}

		hwv = new ErrorInfo(0);

		bool result = false;
		// With exact matching and a type filter, every authorized identifier of that type must
		// match. Identifiers of other types are ignored.
		if (lxr == REQUIRE_EXACT_MATCH)
		{
			int countRequired;
			if (string.IsNullOrEmpty(identifierType))
				countRequired = lxs.Count;
			else
				countRequired = authorizedMatchTypeCount;

			result = count == countRequired;
		}
		else
			result = count >= lxr;

		if (!result)
			hwv = new ErrorInfo(9400);

		return result;
	}
}

/// <summary>
/// Checks that the clock runs at its normal speed while the thread sleeps (twin: SystemClockValidation).
/// </summary>
internal class InitialCheck : CheckBase
{
	private int testDuration = 100;
	private int thresholdPercent = 75;

	public override bool Check()
	{
		DateTime startTime = DateTime.UtcNow;
		Thread.Sleep(testDuration);
		DateTime endTime = DateTime.UtcNow;

		TimeSpan elapsedTime = endTime.Subtract(startTime);
		// With the defaults a sleep measured at under 75 ms fails with 9301.
		double thresholdValue = testDuration * ((double)thresholdPercent / 100);

		if (elapsedTime.TotalMilliseconds < thresholdValue)
		{
			hwv = new ErrorInfo(9301);
			return false;
		}

		return true;
	}
}

/// <summary>
/// Checks the document's stores (aliases) and brings them up to date from the newest one
/// (twin: LicenseAliasValidation).
/// </summary>
internal class ModuleCheck : CheckBase
{
	public const int REQUIRE_ALL_ALIASES = -1;

	private DocumentSourceBase document;
	private bool overwriteOlder = true;
	private string licenseDirectory = "";
	private int numberOfValidAliasesRequired = REQUIRE_ALL_ALIASES;
	private bool writeMissingAliases = true;

	public ModuleCheck(DocumentSourceBase document)
	{
		this.document = document;
	}

	public override bool Check()
	{
		// With no stores, success comes only when none is required.
		if (document.Operations.Count == 0)
		{
			if (numberOfValidAliasesRequired == 0)
				return true;

			hwv = new ErrorInfo(9204);
			return false;
		}

		int totalAliasCount;
		int totalValidCount;
		bool result = CheckAndUpdateAliases(out totalAliasCount, out totalValidCount);
		ErrorInfo validationError = hwv;

		hwv = new ErrorInfo(0);

		try
		{
			if (document.LastUpdated > DateTime.UtcNow)
			{
				hwv = new ErrorInfo(9205);
				return false;
			}
		}
		catch (Exception e)
		{
			hwv = new ErrorInfo(9205, e);
			return false;
		}

		if (overwriteOlder)
		{
			DocumentStore mostCurrentAlias = DocumentStore.SelectLatest(document.Operations);
			// A store newer than the loaded document replaces its content and is written back to
			// every store.
			if (mostCurrentAlias.Timestamp > document.LastUpdated)
			{
				if (!string.IsNullOrEmpty(licenseDirectory) && File.Exists(licenseDirectory))
					document.SaveTo(mostCurrentAlias, licenseDirectory);

				document.LoadFromText(mostCurrentAlias.LastXml);
				document.CheckAll(out int _, out int _);
			}
		}

		if (!result)
		{
			bool validationError9205 = validationError.ErrorCode == 9205;
			if (REQUIRE_ALL_ALIASES == numberOfValidAliasesRequired)
			{
				if (totalValidCount != document.Operations.Count || validationError9205)
				{
					hwv = validationError;
					return false;
				}
			}
			else if (totalValidCount < numberOfValidAliasesRequired || validationError9205)
			{
				hwv = validationError;
				return false;
			}
		}

		return true;
	}

	private bool CheckAndUpdateAliases(out int totalCount, out int totalValidCount)
	{
		List<DocumentStore> invalidAliases = new List<DocumentStore>();
		ErrorInfo lastError = new ErrorInfo(0);
		totalCount = document.Operations.Count;
		totalValidCount = 0;

		if (totalCount == 0)
			return true;

		foreach (DocumentStore alias in document.Operations)
		{
			if (alias.Load())
				totalValidCount++;
			else
			{
				if (writeMissingAliases && alias.Error.ErrorCode == 9200)
					invalidAliases.Add(alias);
				lastError = alias.Error;
			}
		}

		if (invalidAliases.Count > 0 && totalValidCount > 0)
		{
			DocumentStore mostCurrentAlias = DocumentStore.SelectLatest(document.Operations);

			foreach (DocumentStore alias in invalidAliases)
			{
				if (alias.Write(mostCurrentAlias.LastXml) && alias.Load())
					totalValidCount++;
				else
					lastError = alias.Error;
			}

			if (lastError.ErrorCode == 9200 && totalValidCount > 0)
				hwv = new ErrorInfo(0);
		}
		else
			hwv = lastError;

		return totalValidCount == totalCount;
	}
}

/// <summary>
/// Checks that the licence is for this product (twin: LicenseProductValidation, 002 IdRule).
/// The product id is the Totals section's Index.
/// </summary>
internal class ProductCheck : CheckBase
{
	private ApiSession document;
	private List<int> productIds = new List<int>();

	public ProductCheck(ApiSession document, int validProductId)
	{
		this.document = document;
		productIds.Add(validProductId);
	}

	public override bool Check()
	{
		hwv = new ErrorInfo(0);

		if (productIds.Count == 0)
			return true;

		bool foundProductId = false;
		foreach (int prodId in productIds)
		{
			if (prodId == document.Totals.Index)
			{
				foundProductId = true;
				break;
			}
		}

		if (!foundProductId)
		{
			hwv = new ErrorInfo(9021);
			return false;
		}

		return true;
	}
}
