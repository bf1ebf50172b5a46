/*
 * Compiles one user indicator source with Roslyn into an in-memory assembly plus portable PDB, or
 * returns diagnostics saying why it could not. Compile rejects bad file names and oversized
 * sources, then builds a syntax tree through ScriptSource under a hash-derived name. It stops at
 * the first stage that reports a problem: compiler errors, the security walker, then the search
 * for the indicator type. Only then does it add checkpoint calls to the tree and emit. Warnings
 * from the first pass are added to the security, type-search and success results.
 */
using System.Runtime.Loader;
using System.Security.Cryptography;
using System.Text;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Indicators.Sdk;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace CYRINO.Indicators.Scripting;

public static class ScriptCompiler
{
    /// <summary>
    /// Scripts compile against only these framework assemblies plus the SDK assembly; any listed
    /// file missing from the runtime directory is skipped by the File.Exists filter.
    /// </summary>
    private static readonly string[] RuntimeAssemblies = ["System.Private.CoreLib.dll", "System.Runtime.dll", "System.Collections.dll", "System.Linq.dll"];

    /// <summary>
    /// Lazy, so the file checks and reference loading run once, on the first compile, and the list
    /// is shared by every later compilation.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<MetadataReference>> References = new(() =>
    {
        // The runtime directory is the folder holding the core library's assembly.
        string? runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
        List<MetadataReference> references = [];
        references.AddRange(RuntimeAssemblies.Select(x => Path.Combine(runtime!, x)).Where(File.Exists).Select(x => MetadataReference.CreateFromFile(x)));
        references.Add(MetadataReference.CreateFromFile(typeof(Indicator).Assembly.Location));
        return references;
    });

    /// <summary>
    /// Unsafe code is rejected, and concurrentBuild false keeps each compilation on one thread.
    /// </summary>
    private static readonly CSharpCompilationOptions Options = new(OutputKind.DynamicallyLinkedLibrary, allowUnsafe: false, cryptoKeyFile: null, delaySign: null, concurrentBuild: false);

    /// <summary>Hash of everything a compiled indicator depends on: the file and the SDK version.</summary>
    public static string GetHash(string source)
    {
        // ModuleVersionId differs for each build of the SDK assembly, so the same source gives a
        // different hash under a different SDK build.
        Guid sdkVersion = typeof(Indicator).Assembly.ManifestModule.ModuleVersionId;
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source + "\n" + sdkVersion)));
    }

    public static ScriptCompileResult Compile(string fileName, string source, CancellationToken cancellationToken = default)
    {
        // Any of these characters fails the request with a single message before anything is
        // compiled.
        if (fileName.IndexOfAny(['"', '\\', '\n', '\r']) >= 0)
            return Failed("Rename the file: its name can't contain quotes, backslashes or line breaks.");
        // The limit is 262144 characters, which is 256 × 1024.
        if (source.Length > 262144)
            return Failed($"The file is larger than {256} KB.");

        // The first 12 hex characters of the hash name both the generated type ("S" + hash) and
        // the assembly ("LTScript_" + hash), so identical source under the same SDK always gets
        // the same names.
        string hash = GetHash(source)[..12];
        (SyntaxTree tree, string? typeName) = ScriptSource.Build(fileName, source, "S" + hash);
        CSharpCompilation compilation = CSharpCompilation.Create("LTScript_" + hash, syntaxTrees: [ScriptSource.GlobalUsings, tree], references: References.Value, options: Options);
        // Severity >= Warning keeps errors as well as warnings; ToDto drops non-error diagnostics
        // from outside the user's file, and at most 50 are kept.
        List<IndicatorDiagnosticDto> warnings = [.. compilation.GetDiagnostics(cancellationToken).Where(x => x.Severity >= DiagnosticSeverity.Warning).Select(x => ToDto(x, fileName)).Where(x => x != null).Select(x => x!).Take(50)];

        if (warnings.Any(x => x.IsError))
            return new ScriptCompileResult { Diagnostics = warnings };

        // The semantic model belongs to the original tree and is reused by the rewriter, which
        // walks that same tree's root.
        SemanticModel semanticModel = compilation.GetSemanticModel(tree);
        ScriptSecurityWalker security = new(semanticModel);
        security.Visit(tree.GetRoot(cancellationToken));
        if (security.Diagnostics.Count > 0)
            return new ScriptCompileResult { Diagnostics = [.. security.Diagnostics.Concat(warnings)] };

        string? error = null;
        // The search runs only when Build returned no type name, and error then holds its reason.
        typeName ??= FindIndicatorType(compilation, out error);
        if (typeName == null)
            return new ScriptCompileResult { Diagnostics = new List<IndicatorDiagnosticDto> { new() { Message = error } }.Concat(warnings).ToList() };

        // The rewritten tree keeps the original parse options and file path, so emit diagnostics
        // still match the user's file name.
        SyntaxTree rewritten = CSharpSyntaxTree.Create((CSharpSyntaxNode)new ScriptCheckpointRewriter(semanticModel).Visit(tree.GetRoot(cancellationToken))!, ScriptSource.ParseOptions, tree.FilePath, Encoding.UTF8);
        compilation = compilation.ReplaceSyntaxTree(tree, rewritten);

        using MemoryStream assembly = new();
        using MemoryStream pdb = new();
        Microsoft.CodeAnalysis.Emit.EmitResult emit = compilation.Emit(assembly, pdb, options: new Microsoft.CodeAnalysis.Emit.EmitOptions(debugInformationFormat: Microsoft.CodeAnalysis.Emit.DebugInformationFormat.PortablePdb), cancellationToken: cancellationToken);
        // Only emit errors are returned here; first-pass warnings are not included.
        if (!emit.Success)
            return new ScriptCompileResult { Diagnostics = emit.Diagnostics.Where(x => x.Severity == DiagnosticSeverity.Error).Select(x => ToDto(x, fileName) ?? ToDto(x, null)).Take(50).ToList() };

        return new ScriptCompileResult { Assembly = assembly.ToArray(), Pdb = pdb.ToArray(), TypeName = typeName, Diagnostics = warnings };
    }

    private static string? FindIndicatorType(CSharpCompilation compilation, out string? error)
    {
        INamedTypeSymbol? baseType = compilation.GetTypeByMetadataName(typeof(Indicator).FullName!);
        // Searches only the script's own assembly, walking every namespace and nested type, for
        // concrete classes anywhere below Indicator.
        List<INamedTypeSymbol> indicators = [.. GetTypes(compilation.Assembly.GlobalNamespace).Where(x => x is { IsAbstract: false, TypeKind: TypeKind.Class } && Derives(x, baseType))];
        error = indicators.Count switch
        {
            0 => "The file has no statements and no class deriving from Indicator.",
            > 1 => "The file declares more than one Indicator class; keep one per file.",
            _ => null,
        };
        if (indicators.Count != 1)
            return null;

        // A match without a public parameterless constructor is reported and no type name is
        // returned.
        if (!indicators[0].InstanceConstructors.Any(x => x.Parameters.Length == 0 && x.DeclaredAccessibility == Accessibility.Public))
        {
            error = indicators[0].Name + " needs a public constructor without parameters.";
            return null;
        }

        return GetMetadataName(indicators[0]);
    }

    /// <summary>
    /// Builds the reflection-style name: containers are joined with "+", so Inner nested in Outer
    /// within namespace N gives "N.Outer+Inner", and MetadataName keeps generic arity suffixes such
    /// as "`1".
    /// </summary>
    private static string GetMetadataName(INamedTypeSymbol type)
    {
        string name = type.MetadataName;
        for (INamedTypeSymbol? container = type.ContainingType; container != null; container = container.ContainingType)
            name = container.MetadataName + "+" + name;
        return type.ContainingNamespace is { IsGlobalNamespace: false } ns ? ns.ToDisplayString() + "." + name : name;
    }

    private static IEnumerable<INamedTypeSymbol> GetTypes(INamespaceOrTypeSymbol container)
    {
        foreach (ISymbol member in container.GetMembers())
        {
            if (member is INamespaceSymbol ns)
                foreach (INamedTypeSymbol type in GetTypes(ns))
                    yield return type;
            else if (member is INamedTypeSymbol type)
            {
                yield return type;
                foreach (INamedTypeSymbol nested in GetTypes(type))
                    yield return nested;
            }
        }
    }

    private static bool Derives(INamedTypeSymbol type, INamedTypeSymbol? baseType)
    {
        for (INamedTypeSymbol? @base = type.BaseType; @base != null; @base = @base.BaseType)
            if (SymbolEqualityComparer.Default.Equals(@base, baseType))
                return true;
        return false;
    }

    /// <summary>Null for errors in the generated SDK glue, so the user sees only their own file.</summary>
    private static IndicatorDiagnosticDto? ToDto(Diagnostic diagnostic, string? fileName)
    {
        FileLinePositionSpan span = diagnostic.Location.GetMappedLineSpan();
        // A location counts as in the file when its mapped path matches the name, or, with no
        // mapping, when its tree's path does.
        bool inFile = diagnostic.Location.IsInSource && (span.HasMappedPath ? span.Path == fileName : diagnostic.Location.SourceTree?.FilePath == fileName);
        // Errors are always kept; outside the file they get Line and Column 0, otherwise 1-based
        // positions.
        if (fileName != null && !inFile && diagnostic.Severity != DiagnosticSeverity.Error)
            return null;

        return new IndicatorDiagnosticDto
        {
            Line = inFile ? span.StartLinePosition.Line + 1 : 0,
            Column = inFile ? span.StartLinePosition.Character + 1 : 0,
            Message = diagnostic.GetMessage() + " (" + diagnostic.Id + ")",
            IsError = diagnostic.Severity == DiagnosticSeverity.Error,
        };
    }

    private static ScriptCompileResult Failed(string message) => new() { Diagnostics = [new IndicatorDiagnosticDto { Message = message }] };
}

/// <summary>
/// Collectible, so assemblies loaded into it can be unloaded along with the context.
/// </summary>
internal sealed class ScriptLoadContext(string name) : AssemblyLoadContext(name, isCollectible: true);
