using System;

// Represents an item named with a running number.
internal class SequentialItem : LicenseEntry
{
	// The default constructor.
	public SequentialItem():
		base()
	{
		// Names come from a static counter shared by all instances. For example, the first two
		// default-built items get numbers 1 and 2.
		Name = ResourceStrings2.Lookup(103020) + nextId.ToString();
		nextId = nextId + 1;
	}

	// The overloaded constructor.
	// Param 'compName' - The value described by the instance.
	public SequentialItem(string compName):
		base()
	{
		// This constructor also takes a number from the counter, and stores the argument as Value,
		// not as Name.
		Name = ResourceStrings2.Lookup(102964) + nextId.ToString();
		nextId = nextId + 1;
		Value = compName;
	}

	// The overloaded constructor.
	// Param 'compName' - The name described by the instance.
	// Param 'compVersion' - The value described by the instance.
	public SequentialItem(string compName, string compVersion):
		base(compName, compVersion)
	{
	}

	// The overloaded constructor.
	// Param 'compName' - The name described by the instance.
	// Param 'compVersion' - The value described by the instance.
	// Param 'filePath' - The file path described by the instance.
	public SequentialItem(string compName, string compVersion, string filePath):
		base(compName, compVersion, filePath, ResourceStrings2.Lookup(102813))
	{
	}

	// Gets the value that identifies the kind of item.
	public override string Kind
	{
		get
		{
			return ResourceStrings2.Lookup(102747);
		}
	}

	// Represents the next number that has not been used.
	protected static int nextId = 1;
}

// Represents a provider that describes the hosting computer.
internal class ComputerNameSource : FragmentProvider
{
	protected const string ComputerNameKey = "ComputerName";

	// The default constructor.
	public ComputerNameSource():
		base(ResourceStrings2.Lookup(82422))
	{
	}

	// Gathers the items.
	// It returns a collection of items from the hosting computer.
	public override System.Collections.Generic.List<LicenseEntry> CreateItems()
	{
		System.Collections.Generic.List<LicenseEntry> rc = new System.Collections.Generic.List<LicenseEntry>();
		// The list always holds one entry, whose value is Environment.MachineName.
		rc.Add(new SequentialItem(ResourceStrings2.Lookup(82309), System.Environment.MachineName));

		return rc;
	}
}

// Represents an item that always has a name.
internal sealed class UniqueNameItem : LicenseEntry
{
	// The default constructor.
	public UniqueNameItem(string compName, string compVersion, string filePath, string fileHash):
		base(ResolveName(compName), compVersion, filePath, fileHash)
	{
	}

	// Gets the value that identifies the kind of item.
	public override string Kind
	{
		get
		{
			return TypeName;
		}
	}

	// Checks the specified name to see if it is empty or null before assigning to name variable.
	// Param 'NameToTest' - The name for this instance.
	// It returns the name for this instance.
	private static string ResolveName(string NameToTest)
	{
		// A non-empty name is kept as given and uses no number.
		if(!string.IsNullOrEmpty(NameToTest))
		{
			return NameToTest;
		}
		else
		{
			string param = ResourceStrings2.Lookup(110892);
			// The post-increment returns the current number and then advances it. The first
			// generated name ends in 1 and the next in 2.
			int nextInstanceId_post = nextInstanceId++;
			return param + nextInstanceId_post.ToString();
		}
	}

	// Represents the next number for a generated name.
	private static int nextInstanceId = 1;
}
