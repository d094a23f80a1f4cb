namespace Alsatix.Contracts;

/// <summary>
/// The apple store's sellable catalog. No amounts travel in requests — the
/// product is identified on the receipt, so buying can never change it.
/// </summary>
public sealed record ApplePurchaseCatalog(
    bool Enabled,
    Guid AppAccountToken,
    IReadOnlyList<AppleCoinProduct> Products);

public sealed record ApplePurchaseClaim(string TransactionId);

public sealed record ApplePurchaseResult(string TransactionId, string Outcome);
