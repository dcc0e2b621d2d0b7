/*
 * REST parameters carrying one public field, Typ; GetResponseType names OtvorZasuvkuStatus as the
 * type of the reply.
 */
namespace PrireTiaAPI
{
    using System;

    public class OtvorZasuvkuPars : IRestApiParams
    {
        public TypZasuvky Typ;

        public string GetRestAction()
        {
            return StringResources.GetString(797375244);
        }

        public System.Type GetResponseType()
        {
            return typeof(OtvorZasuvkuStatus);
        }
    }
}
