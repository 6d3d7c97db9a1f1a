/*
 * Declares the expression type whose result is Blob.BlobData, with its fixed class and type
 * identifiers; all behaviour is inherited from ExpressionType.
 */
namespace VELNENEX.Core.Types
{
	public class ExpressionBlob : ExpressionType<Blob.BlobData>
	{
		public static readonly ObjectID	_ClassID = new ObjectID("0AC23926-9050-471B-94A3-E1F0BFF5B31D");
		public static readonly ObjectID	_TypeID = new ObjectID("0ACCD495-6477-48D0-B395-DA282DE90608");

		public	ExpressionBlob(IComplexProperty parent) : base(parent)
		{
		}
	}
}
