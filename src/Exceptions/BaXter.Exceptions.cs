using System;

namespace BaXter.Exceptions
{
    /// <summary>
    /// Exception Thrown when attempting to read a document with no BaXter metadata
    /// </summary>
    public class NonBarberaDocumentException : Exception
    {
        public NonBarberaDocumentException(String message) : base(message)
        {
        }
    }

	/// <summary>
	/// Exception thrown when the document version exceeds the capabilities of the IDMF
	/// </summary>
	public class IncompatibleVersionException : Exception
	{
		public IncompatibleVersionException(String message) : base(message)
		{
		}
	}

	/// <summary>
	/// Exception thrown upon invalid barcode data values
	/// </summary>
	public class BarcodeException : Exception
	{
		public BarcodeException(String message) : base(message)
		{
		}
	}

	/// <summary>
	/// Exception thrown upon invalid uuid
	/// </summary>
	public class InvalidUUIDException : Exception
	{
		public InvalidUUIDException(String message) : base(message)
		{
		}
	}
}
