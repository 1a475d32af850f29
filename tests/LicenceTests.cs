using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace JaltaTec.Tests;

/// <summary>
/// The licence engine of 001 refuses without a licence. No key, licence file or licence resource is
/// made here: the texts handed in are plainly not licences.
/// </summary>
public class LicenceTests
{
    // The signed envelope every licence check opens first (LicenseFile.TryLoad, as KeyStoreSession
    // runs it) refuses a text that is not a signed licence with error 9001.
    [Fact]
    public void LicenceEnvelopeRefusesATextThatIsNotASignedLicence()
    {
        var file = new LicenseFile();

        Assert.False(file.TryLoad("this is not a licence"));
        Assert.Equal(9001, file.LastError.ErrorCode);
    }

    // ValidateLicense's identifier rule (ActivationCheck) refuses with 9400: no identifier in the
    // licence, an identifier of this machine that differs, or (all required) one of two missing.
    [Theory]
    [InlineData(new string[0], -1)]
    [InlineData(new[] { "other-host" }, 1)]
    [InlineData(new[] { "this-host", "other-host" }, -1)]
    public void ActivationCheckRefusesIdentifiersThatDoNotMatch(string[] inLicence, int required)
    {
        var licence = new List<LicenseEntry>();
        foreach (string value in inLicence)
            licence.Add(new SequentialItem("machine", value));
        var machine = new List<LicenseEntry> { new SequentialItem("machine", "this-host") };
        var check = new ActivationCheck(licence, machine, required);

        Assert.False(check.Validate());
        Assert.Equal(9400, check.Error.ErrorCode);
    }

    // Each floating-licence call is invoked by its own name on ServiceTransport: the method is found
    // and runs (it then fails in the transport, whose URL format is a hidden string), instead of
    // MissingMethodException.
    [Theory]
    [InlineData(typeof(OpenCall))]
    [InlineData(typeof(PollCall))]
    [InlineData(typeof(CloseCall))]
    [InlineData(typeof(CheckinCall))]
    [InlineData(typeof(CheckoutCall))]
    public void FloatingCallReachesItsTransportMethod(Type callType)
    {
        // ServiceTransport's constructor reads its URL from a resource that is absent.
        var transport = BehindTheCheck.Create<ServiceTransport>();
        var call = (FloatingServiceCall)Activator.CreateInstance(callType, transport, null);

        var ex = Record.Exception(() => call.InvokeService("<request/>"));

        Assert.IsType<TargetInvocationException>(ex);
    }
}
