/*
 * Rewrites a C# syntax tree so that a call to IndicatorRuntime.Checkpoint() runs at the start of
 * each loop iteration, before each goto, and at the start of each method-like body. Every visitor
 * first lets the base rewriter transform the children, so nested loops and lambdas are already
 * guarded when the outer body gets its checkpoint. Arrow-bodied members are turned into block
 * bodies so there is a statement position for the call. The semantic model is used only to decide
 * whether an arrow expression becomes a return or a plain statement.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CYRINO.Indicators.Scripting;

/// <summary>
/// Injects an IndicatorRuntime.Checkpoint() call at the top of every
/// method, lambda, local function and property/indexer accessor body, and
/// at the top of every loop body (so long computations off the bar-update
/// call path still observe the execution timeout).
/// </summary>
internal sealed class ScriptCheckpointRewriter : CSharpSyntaxRewriter
{
    /// <summary>
    /// Model of the original tree. Symbol lookups must use the nodes from before the rewrite,
    /// because rewritten nodes belong to no tree this model knows.
    /// </summary>
    private readonly SemanticModel _model;

    /// <summary>
    /// Disabling structured-trivia visiting keeps the rewriter out of doc comments and directives,
    /// so no checkpoints are placed there.
    /// </summary>
    public ScriptCheckpointRewriter(SemanticModel model)
        : base(visitIntoStructuredTrivia: false)
    {
        _model = model;
    }

    /// <summary>
    /// The call is qualified with global:: so a script's own types or namespaces cannot shadow the
    /// runtime class. The trailing newline keeps the emitted statements on separate lines.
    /// </summary>
    private static StatementSyntax Checkpoint()
        => SyntaxFactory.ParseStatement(
                "global::CYRINO.Indicators.Sdk.IndicatorRuntime.Checkpoint();")
            .WithTrailingTrivia(SyntaxFactory.EndOfLine("\n"));

    /// <summary>
    /// The checkpoint sits inside the loop body, so it runs once per iteration; the initializer and
    /// condition get none.
    /// </summary>
    public override SyntaxNode? VisitForStatement(ForStatementSyntax node)
    {
        var n = (ForStatementSyntax)base.VisitForStatement(node)!;
        return n.WithStatement(Guard(n.Statement));
    }

    public override SyntaxNode? VisitForEachStatement(ForEachStatementSyntax node)
    {
        var n = (ForEachStatementSyntax)base.VisitForEachStatement(node)!;
        return n.WithStatement(Guard(n.Statement));
    }

    public override SyntaxNode? VisitForEachVariableStatement(ForEachVariableStatementSyntax node)
    {
        var n = (ForEachVariableStatementSyntax)base.VisitForEachVariableStatement(node)!;
        return n.WithStatement(Guard(n.Statement));
    }

    public override SyntaxNode? VisitWhileStatement(WhileStatementSyntax node)
    {
        var n = (WhileStatementSyntax)base.VisitWhileStatement(node)!;
        return n.WithStatement(Guard(n.Statement));
    }

    /// <summary>
    /// For do-while, the guard at the top of the body also covers the first pass, which runs before
    /// the condition is tested.
    /// </summary>
    public override SyntaxNode? VisitDoStatement(DoStatementSyntax node)
    {
        var n = (DoStatementSyntax)base.VisitDoStatement(node)!;
        return n.WithStatement(Guard(n.Statement));
    }

    /// <summary>
    /// Returning a Block keeps the goto a single statement, so a form like "if (c) goto L;" stays
    /// valid.
    /// </summary>
    public override SyntaxNode? VisitGotoStatement(GotoStatementSyntax node)
    {
        // A goto loop that never returns to an injected checkpoint escapes
        // the guard; inject ahead of the jump so any goto that does revisit
        // a labelled statement meets the watchdog again.
        return SyntaxFactory.Block(Checkpoint(), (StatementSyntax)base.VisitGotoStatement(node)!);
    }

    public override SyntaxNode? VisitMethodDeclaration(MethodDeclarationSyntax node)
    {
        // The symbol is fetched before base.VisitMethodDeclaration, while the node still belongs
        // to the tree the model describes.
        bool returnsVoid = ReturnsVoid(ModelExtensions.GetDeclaredSymbol(_model, node));
        var n = (MethodDeclarationSyntax)base.VisitMethodDeclaration(node)!;
        if (n.Body == null && n.ExpressionBody == null)
            return n;                                           // abstract or extern
        // For example, "int F() => x * 2;" becomes a block holding the checkpoint and "return x *
        // 2;". The semicolon that ended the arrow form is dropped because a block body has none.
        return n.WithBody(GuardBody(n.Body, n.ExpressionBody, returnsVoid))
                .WithExpressionBody(null)
                .WithSemicolonToken(default);
    }

    public override SyntaxNode? VisitLocalFunctionStatement(LocalFunctionStatementSyntax node)
    {
        bool returnsVoid = ReturnsVoid(ModelExtensions.GetDeclaredSymbol(_model, node));
        var n = (LocalFunctionStatementSyntax)base.VisitLocalFunctionStatement(node)!;
        return n.WithBody(GuardBody(n.Body, n.ExpressionBody, returnsVoid))
                .WithExpressionBody(null)
                .WithSemicolonToken(default);
    }

    public override SyntaxNode? VisitConstructorDeclaration(ConstructorDeclarationSyntax node)
    {
        var n = (ConstructorDeclarationSyntax)base.VisitConstructorDeclaration(node)!;
        // True makes an expression-bodied constructor keep its expression as a plain statement
        // rather than a return.
        return n.WithBody(GuardBody(n.Body, n.ExpressionBody, true))
                .WithExpressionBody(null)
                .WithSemicolonToken(default);
    }

    public override SyntaxNode? VisitOperatorDeclaration(OperatorDeclarationSyntax node)
    {
        var n = (OperatorDeclarationSyntax)base.VisitOperatorDeclaration(node)!;
        // False turns the arrow expression into a return statement.
        return n.WithBody(GuardBody(n.Body, n.ExpressionBody, false))
                .WithExpressionBody(null)
                .WithSemicolonToken(default);
    }

    public override SyntaxNode? VisitConversionOperatorDeclaration(
        ConversionOperatorDeclarationSyntax node)
    {
        var n = (ConversionOperatorDeclarationSyntax)base.VisitConversionOperatorDeclaration(node)!;
        return n.WithBody(GuardBody(n.Body, n.ExpressionBody, false))
                .WithExpressionBody(null)
                .WithSemicolonToken(default);
    }

    public override SyntaxNode? VisitAccessorDeclaration(AccessorDeclarationSyntax node)
    {
        // Setters and init accessors report a void return, so their arrow expression stays a
        // statement; getters get a return.
        bool returnsVoid = ReturnsVoid(ModelExtensions.GetDeclaredSymbol(_model, node));
        var n = (AccessorDeclarationSyntax)base.VisitAccessorDeclaration(node)!;
        if (n.Body == null && n.ExpressionBody == null)
            return n;                                           // auto-accessor
        return n.WithBody(GuardBody(n.Body, n.ExpressionBody, returnsVoid))
                .WithExpressionBody(null)
                .WithSemicolonToken(default);
    }

    /// <summary>
    /// A property-level arrow such as "int P =&gt; x;" is not an accessor, so
    /// VisitAccessorDeclaration never sees it. It is rebuilt here as a guarded get accessor.
    /// </summary>
    public override SyntaxNode? VisitPropertyDeclaration(PropertyDeclarationSyntax node)
    {
        var n = (PropertyDeclarationSyntax)base.VisitPropertyDeclaration(node)!;
        if (n.ExpressionBody == null)
            return n;
        return n.WithExpressionBody(null)
                .WithSemicolonToken(default)
                .WithAccessorList(GetterOnly(n.ExpressionBody));
    }

    public override SyntaxNode? VisitIndexerDeclaration(IndexerDeclarationSyntax node)
    {
        var n = (IndexerDeclarationSyntax)base.VisitIndexerDeclaration(node)!;
        if (n.ExpressionBody == null)
            return n;
        return n.WithExpressionBody(null)
                .WithSemicolonToken(default)
                .WithAccessorList(GetterOnly(n.ExpressionBody));
    }

    public override SyntaxNode? VisitParenthesizedLambdaExpression(
        ParenthesizedLambdaExpressionSyntax node)
    {
        // If the model resolves no symbol, ReturnsVoid yields false and the lambda's expression
        // becomes a return statement.
        bool returnsVoid = ReturnsVoid(_model.GetSymbolInfo(node).Symbol);
        var n = (ParenthesizedLambdaExpressionSyntax)base.VisitParenthesizedLambdaExpression(node)!;
        // For example, "x => x + 1" becomes "x => { Checkpoint(); return x + 1; }".
        return n.WithBlock(GuardLambda(n.Block, n.ExpressionBody, returnsVoid))
                .WithExpressionBody(null);
    }

    public override SyntaxNode? VisitSimpleLambdaExpression(SimpleLambdaExpressionSyntax node)
    {
        bool returnsVoid = ReturnsVoid(_model.GetSymbolInfo(node).Symbol);
        var n = (SimpleLambdaExpressionSyntax)base.VisitSimpleLambdaExpression(node)!;
        return n.WithBlock(GuardLambda(n.Block, n.ExpressionBody, returnsVoid))
                .WithExpressionBody(null);
    }

    public override SyntaxNode? VisitAnonymousMethodExpression(AnonymousMethodExpressionSyntax node)
    {
        var n = (AnonymousMethodExpressionSyntax)base.VisitAnonymousMethodExpression(node)!;
        // An anonymous method always has a block, so only Guard is needed.
        return n.WithBlock(Guard(n.Block));
    }

    /// <summary>
    /// Builds a list with a get accessor only, so a value-returning arrow body becomes "get {
    /// Checkpoint(); return expr; }".
    /// </summary>
    private static AccessorListSyntax GetterOnly(ArrowExpressionClauseSyntax body)
        => SyntaxFactory.AccessorList(SyntaxFactory.SingletonList(
            SyntaxFactory.AccessorDeclaration(SyntaxKind.GetAccessorDeclaration,
                GuardBody(null, body, false))));

    /// <summary>
    /// Produces a block with the checkpoint first. A block body is prefixed; an expression body is
    /// wrapped as a throw, a return or an expression statement.
    /// </summary>
    private static BlockSyntax GuardLambda(BlockSyntax? block, CSharpSyntaxNode? expression,
        bool returnsVoid)
    {
        if (block == null)
        {
            if (expression is ThrowExpressionSyntax t)
                // A throw expression cannot be wrapped; throw statements
                // already abort a run, so guarding the block is enough.
                return SyntaxFactory.Block(Checkpoint(), SyntaxFactory.ThrowStatement(t.Expression));
            if (!returnsVoid)
                return SyntaxFactory.Block(Checkpoint(), SyntaxFactory.ReturnStatement((ExpressionSyntax)expression!));
            return SyntaxFactory.Block(Checkpoint(),
                SyntaxFactory.ExpressionStatement((ExpressionSyntax)expression!));
        }

        return Guard(block);
    }

    private static BlockSyntax GuardBody(BlockSyntax? block,
        ArrowExpressionClauseSyntax? arrow, bool returnsVoid)
        => GuardLambda(block, arrow?.Expression, returnsVoid);

    /// <summary>
    /// A block keeps its own statements with the checkpoint inserted at index 0. A single statement
    /// is wrapped, so "while (c) i++;" becomes "while (c) { Checkpoint(); i++; }".
    /// </summary>
    private static BlockSyntax Guard(StatementSyntax body)
    {
        if (body is BlockSyntax block)
            return block.WithStatements(block.Statements.Insert(0, Checkpoint()));
        return SyntaxFactory.Block(Checkpoint(), body);
    }

    /// <summary>
    /// Null and non-method symbols count as not void.
    /// </summary>
    private static bool ReturnsVoid(ISymbol? symbol)
        => symbol is IMethodSymbol m && m.ReturnsVoid;
}
