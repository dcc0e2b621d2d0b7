/*
 * Holds what SendMessage returns: the error type and message, the request text logged to the CHDU,
 * and the parsed answer, which is null when no body came back.
 */
namespace PrireTia.WebClient

{
    public class PrireTiaWebClientResponse
    {
        int _ErrorType;
		string _Message;
		string _RequestMessage;
		ResponseMessage _ResponseMessage;
		

        public PrireTiaWebClientResponse()
        {
			
        }
		
		public int ErrorType
		{
			get
			{
				return this._ErrorType;
			}
			set
			{
				this._ErrorType = value;
			}
		}
		
		public string Message
		{
			get
			{
				return this._Message;
			}
			set
			{
				this._Message = value;
			}
		}
		
		public string RequestMessage
		{
			get
			{
				return this._RequestMessage;
			}
			set
			{
				this._RequestMessage = value;
			}
		}
		
		public ResponseMessage ResponseMessage
		{
			get
			{
				return this._ResponseMessage;
			}
			set
			{
				this._ResponseMessage = value;
			}
		}
    }
}
