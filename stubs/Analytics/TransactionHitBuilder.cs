// Stand-in for Google Analytics for Unity's TransactionHitBuilder: a store transaction hit.
public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
	public TransactionHitBuilder SetTransactionID(string transactionID) { return Set("id", transactionID); }
	public TransactionHitBuilder SetAffiliation(string affiliation) { return Set("affiliation", affiliation); }
	public TransactionHitBuilder SetRevenue(double revenue) { return Set("revenue", revenue); }
	public TransactionHitBuilder SetTax(double tax) { return Set("tax", tax); }
	public TransactionHitBuilder SetShipping(double shipping) { return Set("shipping", shipping); }
}
