// Loads a rules XML, and the rule files in its folder, into a Financials database.
// Usage: dotnet run --project examples/RulesLoader -- <rules.xml> <server> <database> <company> <user> <password>
using System.Xml.Serialization;
using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Client.Service.Models;
using VelviNex.BuildTool.Core;
using VelviNex.BuildTool.Core.EventEngine;
using VelviNex.BuildTool.Core.Execution;

// Six arguments are required: args[0] is the rules XML, and args[1] to args[5] fill the
// credentials in the order shown.
if (args.Length < 6)
{
    Console.Error.WriteLine("Usage: RulesLoader <rules.xml> <server> <database> <company> <user> <password>");
    return 1;
}

var credentials = new FinancialsCredentials { Server = args[1], Database = args[2], CompanyCode = args[3], UserId = args[4], Password = args[5] };
var folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
using var package = new BuildPackage();
// Every file under the rules file's folder is added, at any depth and including the rules XML
// itself, under its path relative to that folder; for example, folder/sub/a.sql becomes sub/a.sql.
foreach (var path in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
{
    package.Contents.Files.Add(await VelviNex.BuildTool.Core.Models.File.CreateAsync(Path.GetRelativePath(folder, path), path));
}

XmlRulesSchema rules;
using (var reader = File.OpenRead(args[0]))
{
    // XmlSerializer throws InvalidOperationException when the document does not match
    // XmlRulesSchema, which ends the run before anything is loaded into the database.
    rules = (XmlRulesSchema)new XmlSerializer(typeof(XmlRulesSchema)).Deserialize(reader);
}

using var context = new BuildContext(package, new ServiceEnvironment(new Dictionary<string, object>(), new DatabaseAccess(credentials), credentials));
await rules.LoadAsync(context);
Console.WriteLine($"{rules.GetRules().Count()} rule(s) loaded into {credentials.Database}.");
return 0;
