using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
// args[0]: rsp file with csc args; args[1]: base dir; prints all diagnostics (errors) incl. method bodies
var rsp = File.ReadAllText(args[0]);
var argv = CSharpCommandLineParser.SplitCommandLineIntoArguments(rsp, removeHashComments: true).ToArray();
var cmd = CSharpCommandLineParser.Default.Parse(argv, args[1], null);
var trees = cmd.SourceFiles.DistinctBy(f => f.Path).AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f.Path), cmd.ParseOptions, f.Path)).ToList();
var refs = cmd.MetadataReferences.Select(r => (MetadataReference)MetadataReference.CreateFromFile(r.Reference)).ToList();
var comp = CSharpCompilation.Create("AndroidTransfer", trees, refs, cmd.CompilationOptions);
var filter = args.Length > 2 ? args[2] : null;
foreach (var t in trees.Where(t => filter == null || t.FilePath.Contains(filter)).AsParallel())
{
    var sm = comp.GetSemanticModel(t);
    foreach (var d in sm.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error))
        Console.WriteLine(d.ToString());
}
