namespace PrireTiaAPI
{
    using System;

    /// <summary>
    /// Parameters that can go to the REST service: the action they are posted to and the type
    /// its answer is read into.
    /// </summary>
    public interface IRestApiParams
    {
        string GetRestAction();

        Type GetResponseType();
    }
}
