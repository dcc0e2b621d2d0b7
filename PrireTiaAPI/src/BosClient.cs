/*
 * Sends requests for one device, identified by its JB id, through a single BosConnector whose URL
 * is built from a base URL and that id. Send and SendToUrl post a "SetDevice" query that is built
 * once in the constructor. Submit and SubmitTo post a "SetEvidence" query carrying an action and
 * the content serialized twice, as XML and as JSON. The "To" variants point the connector at
 * another URL for one call and restore the saved URL in a finally block, so later calls go to the
 * constructor URL again.
 */
using System;
using System.Threading;
using Talterix;
using Newtonsoft.Json;
using PrireTia.Tools;

internal sealed class BosClient
{
    /// <summary>
    /// Shared by every call. Its Url is changed for the length of a "To" call and then put back.
    /// </summary>
    private BosConnector bosConnector;

    /// <summary>
    /// Reused by every Send and SendToUrl. Its JBID value is fixed here, so a later SetClientName
    /// does not change it.
    /// </summary>
    private BosClient.BosQueryRequest bosQuery;

    private string JBId;

    /// <summary>
    /// Read and written only by GetTimeout and SetTimeout. The constructor hands its timeout to the
    /// connector instead, so this stays 0 until SetTimeout is called.
    /// </summary>
    private int TimeoutMs;

    /// <summary>
    /// Passes a timeout of 0 straight through to BosConnector.
    /// </summary>
    public BosClient(string url, string JB) : this(url, JB, 0)
    {
    }

    public BosClient(string url, string JB, int timeout)
    {
        this.JBId = JB;
        BosConnector.BosDataRequestValues values = new BosConnector.BosDataRequestValues();
        values.Add("JBID", JB);
        string text = string.Empty;
        if (url.ToLower().Contains("/bosrequest"))
        {
            text = url + "?jbid=" + JB;
        }
        else
        {
            text = url + "/BosRequest.aspx?jbid=" + JB;
        }

        bosConnector = new BosConnector(text, timeout);
        bosConnector.SetBID("PRIRETIAAPI", PrireTiaAPI.PrireTiaAPI.GetAssemblyVersion());
        bosQuery = new BosClient.BosQueryRequest
        {
            Query = "SetDevice",
            Values = values
        };
    }

    public string GetUrl()
    {
        return this.bosConnector.Url;
    }

    public string GetClientName()
    {
        return this.JBId;
    }

    public void SetClientName(string JBID)
    {
        this.JBId = JBID;
    }

    /// <summary>The serial number the device registered with (its JB id).</summary>
    public string DajSerioveCislo()
    {
        return this.JBId;
    }

    public int GetTimeout()
    {
        return this.TimeoutMs;
    }

    public void SetTimeout(int t)
    {
        this.TimeoutMs = t;
    }

    /// <summary>
    /// Restores the saved URL even if SetData throws. Unlike SubmitTo, it takes no lock on the
    /// connector while the URL is swapped.
    /// </summary>
    public BosClient.SetDataResponse SendToUrl(string targetUrl)
    {
        BosClient.SetDataResponse result = null;
        string url = this.bosConnector.Url;
        try
        {
            this.bosConnector.Url = targetUrl;
            result = new BosClient.SetDataResponse(this.bosConnector.SetData(this.bosQuery));
        }
        finally
        {
            this.bosConnector.Url = url;
        }
        return result;
    }

    /// <summary>
    /// Posts to whatever Url the connector holds right now.
    /// </summary>
    public BosClient.SetDataResponse Send()
    {
        return new BosClient.SetDataResponse(this.bosConnector.SetData(this.bosQuery));
    }

    public BosClient.PersistResponse Submit(string action, object content)
    {
        return this.SubmitTo(action, content, this.bosConnector.Url);
    }

    /// <summary>
    /// targetUrl is the target url for this call only. The content goes out twice, as XML and as
    /// JSON, and JBID is read from the current client name.
    /// </summary>
    public BosClient.PersistResponse SubmitTo(string action, object content, string targetUrl)
    {
        BosConnector.BosDataRequestValues values = new BosConnector.BosDataRequestValues();
        values.Add("Action", action);
        values.Add("XmlContent", StringSerializer.Serialize(content, true));
        values.Add("JsonContent", JsonConvert.SerializeObject(content));
        // The client name is read at call time, so SetClientName affects later submits. The
        // SetDevice query is not affected.
        values.Add("JBID", this.GetClientName());
        BosClient.BosQueryRequest request = new BosClient.BosQueryRequest();
        request.Query = "SetEvidence";
        request.Values = values;
        // ContentType carries JsonIgnore, so it is not written into the JSON form of the request.
        request.ContentType = "application/json";
        BosConnector obj;
        // The lock covers the swap, the send and the restore. Another SubmitTo on this client
        // therefore cannot see or overwrite the temporary URL.
        Monitor.Enter(obj = this.bosConnector);
        BosClient.PersistResponse result;
        try
        {
            BosClient.PersistResponse persistResponse = null;
            string url = this.bosConnector.Url;
            try
            {
                this.bosConnector.Url = targetUrl;
                persistResponse = new BosClient.PersistResponse(this.bosConnector.SetData(request));
            }
            finally
            {
                this.bosConnector.Url = url;
            }
            result = persistResponse;
        }
        finally
        {
            Monitor.Exit(obj);
        }
        return result;
    }

    /// <summary>
    /// Reads the "Action", "Content" and "PK" values from the connector's response by key.
    /// </summary>
    public sealed class SetDataResponse : BosSiteResponse
    {
        internal SetDataResponse(BosConnector.BosSetDataResponse res) : base(res)
        {
        }

        public string Action
        {
            get
            {
                return this.bosResponse.GetValue("Action");
            }
        }

        public string Content
        {
            get
            {
                return this.bosResponse.GetValue("Content");
            }
        }

        public string PrimaryKey
        {
            get
            {
                return this.bosResponse.GetValue("PK");
            }
        }
    }

    public sealed class PersistResponse : BosSiteResponse
    {
        internal PersistResponse(BosConnector.BosSetDataResponse res) : base(res)
        {
        }
    }

    /// <summary>
    /// ContentType defaults to "application/json" and is kept out of JSON serialization.
    /// </summary>
    public sealed class BosQueryRequest : BosConnector.BosSetDataRequest
    {
        [JsonIgnore]
        public string ContentType { get; set; }

        public BosQueryRequest()
        {
            this.ContentType = "application/json";
        }
    }
}
