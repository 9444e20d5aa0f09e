/*
 * Saves packages from Packages.CreateAsync to bytes, edits single zip entries with
 * Packages.Rewrite, and loads them again with BuildPackage.LoadAsync. LoadAsync's callback
 * receives the signature state, and its return value decides whether an unsigned or altered
 * package still loads. Further tests cover the JSON serializer leaving streams open, rejection of
 * unknown step types, replacement of File data, and the StepDescriptor catalogue.
 */
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.Models;
using VelviNex.BuildTool.Core.Models.Steps;
using VelviNex.BuildTool.Core.Serialization;
using Xunit;

namespace VelviNex.Tests.Core;

public class PackageTests
{
    /// <summary>
    /// Saves a one-step Demo package with a defaulted Name parameter and a notes.txt entry, so each
    /// test edits its own copy of the bytes.
    /// </summary>
    private static async Task<byte[]> SavedPackageAsync()
    {
        var process = new Process { Name = "Demo" };
        process.Parameters.Add(new Parameter { Name = "Name", Type = ParameterType.String, Prompt = "Your name", Default = "World" });
        process.Steps.Add(new Message { Title = "Hello", Text = "Hello $(Name)" });
        return await Packages.SaveAsync(await Packages.CreateAsync(process, ("notes.txt", "some notes")));
    }

    [Fact]
    public async Task SignedPackageLoadsBackWithItsProcessAndFiles()
    {
        var saved = await SavedPackageAsync();

        // A callback that returns false refuses any package whose check fails, so a successful
        // load here shows the saved signatures match.
        using var package = await BuildPackage.LoadAsync(new MemoryStream(saved), _ => false);

        Assert.Equal("Demo", package.Process.Name);
        Assert.Equal("Hello $(Name)", ((Message)Assert.Single(package.Process.Steps)).Text.Value);
        Assert.Equal("World", Assert.Single(package.Process.Parameters).Default.Value);
        using var reader = new StreamReader(package.Contents.Get("notes.txt").Open());
        Assert.Equal("some notes", reader.ReadToEnd());
        Assert.False(string.IsNullOrEmpty(package.Signatures.Process));
    }

    /// <summary>
    /// Each row gives the entry to edit, the text to replace, its replacement, and the state the
    /// callback must receive. Null from and to make Rewrite delete signatures.json, which leaves
    /// the package unsigned.
    /// </summary>
    public static TheoryData<string, string, string, PackageSignatureState> Tampering => new()
    {
        { "process.json", "Hello $(Name)", "Goodbye $(Name)", PackageSignatureState.Invalid },
        { "notes.txt", "some notes", "other notes", PackageSignatureState.Invalid },
        { "signatures.json", null, null, PackageSignatureState.Unsigned },
    };

    [Theory]
    [MemberData(nameof(Tampering))]
    public async Task TamperedOrUnsignedPackageIsRefusedUnlessTheHandlerAccepts(string entry, string from, string to, PackageSignatureState expected)
    {
        var changed = Packages.Rewrite(await SavedPackageAsync(), entry, text => from == null ? null : text.Replace(from, to));
        var states = new List<PackageSignatureState>();

        // The first load's callback records the state it was offered and refuses, which must throw
        // BuildPackageException. The second load accepts the same bytes and must still give the
        // process.
        await Assert.ThrowsAsync<BuildPackageException>(() => BuildPackage.LoadAsync(new MemoryStream(changed), state =>
        {
            states.Add(state);
            return false;
        }));
        using var accepted = await BuildPackage.LoadAsync(new MemoryStream(changed), _ => true);

        Assert.Equal(expected, Assert.Single(states));
        Assert.Equal("Demo", accepted.Process.Name);
    }

    [Fact]
    public async Task PackageMissingAListedFileIsRefusedAsInvalid()
    {
        // Deleting a file that the signatures still list is reported as Invalid, not Unsigned.
        var changed = Packages.Rewrite(await SavedPackageAsync(), "notes.txt", _ => null);
        var states = new List<PackageSignatureState>();

        await Assert.ThrowsAsync<BuildPackageException>(() => BuildPackage.LoadAsync(new MemoryStream(changed), state =>
        {
            states.Add(state);
            return false;
        }));

        Assert.Equal(PackageSignatureState.Invalid, Assert.Single(states));
    }

    [Fact]
    public void JsonSerializerLeavesTheCallersStreamOpen()
    {
        var serializer = new JsonObjectSerializer();
        using var stream = new MemoryStream();

        // Serialize and Deserialize must not dispose the stream. The stream can then be rewound
        // between the calls, and a disposed MemoryStream would report CanRead and CanWrite as
        // false.
        serializer.Serialize(stream, new Signatures { Process = "p" }, out _);
        stream.Position = 0;
        var read = serializer.Deserialize<Signatures>(stream, out _);

        Assert.Equal("p", read.Process);
        Assert.True(stream.CanRead && stream.CanWrite);
    }

    [Fact]
    public async Task ProcessNamingAnUnknownStepIsRefused()
    {
        // Step types appear in process.json with a "Message/" prefix. Renaming that prefix to
        // Unknown makes loading throw SerializationStepNotFoundException even though the callback
        // accepts the broken signature.
        var changed = Packages.Rewrite(await SavedPackageAsync(), "process.json", text => text.Replace("\"Message/", "\"Unknown/"));

        var error = await Assert.ThrowsAsync<SerializationStepNotFoundException>(() => BuildPackage.LoadAsync(new MemoryStream(changed), _ => true));
        Assert.Contains("Unknown", error.Message);
    }

    [Fact]
    public async Task FileDataReplacedByShorterDataReadsBackFromTheStartOfEachOpenedStream()
    {
        // After ten bytes are replaced by four, the size must be 4 and each newly opened stream
        // must start at offset 0. Reading one byte from first must not move second, and the CRC
        // must match the new data.
        using var file = await VelviNex.BuildTool.Core.Models.File.CreateAsync("a.txt", "0123456789"u8.ToArray());
        await file.SetDataAsync("abcd"u8.ToArray());
        using var first = file.Open();
        using var second = file.Open();
        first.ReadByte();

        Assert.Equal(4, file.GetSize());
        Assert.Equal("abcd", new StreamReader(second).ReadToEnd());
        Assert.Equal(VelviNex.BuildTool.Core.Crc32.Calculate("abcd"u8), file.Crc32);
    }

    [Fact]
    public void StepDescriptorsListEveryStepAndCreateAndCloneNewSteps()
    {
        // Assert.Subset only checks that the eight listed names are all among the descriptor
        // names, so other step types may exist too.
        var descriptors = StepDescriptor.EnumerateLatest().ToDictionary(d => d.Name);

        Assert.Subset(descriptors.Keys.ToHashSet(), new HashSet<string> { "Message", "Execute", "Install", "Import", "PowerShell", "Udi", "Workflow", "SqlScript" });
        Assert.Contains(descriptors["PowerShell"].Properties, p => p.IsOutput);
        // CreateInstance gives a titled new step. The string assigned to Arguments converts to an
        // ExpressionValue, which is read back through .Value. Clone copies Arguments but gives the
        // copy its own Id.
        var step = (Execute)descriptors["Execute"].CreateInstance();
        Assert.Equal("Execute: New Step", step.Title);
        step.Arguments = "-v";
        var clone = (Execute)step.Clone();
        Assert.NotEqual(step.Id, clone.Id);
        Assert.Equal("-v", clone.Arguments.Value);
    }
}
