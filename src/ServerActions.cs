/*
 * Sends game requests to the server one at a time. Each public request method builds a
 * RequestObject with an action name and parameters and passes it to Add, which enqueues it and
 * calls TryToSend. TryToSend dequeues only when no response is awaited, records the request as
 * lastRequest and starts a GET or POST coroutine. The coroutine appends device, version and state
 * parameters, waits for the response and, on success, hands the DownloadHandler to the callback,
 * clears waitForResponse and sends the next queued request. Connection failures resend lastRequest
 * until the timeout, and other failures throw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System;
using System.Runtime.CompilerServices;
using Facebook.Unity;
using System.Globalization;

public class ServerActions : MonoBehaviour{

    /// <summary>
    /// While true, SendSaveToServer drops save requests instead of queueing them; SavingsWindow
    /// sets it back to false after a save is picked.
    /// </summary>
    public bool sendSavePaused = false;

    /// <summary>
    /// One queued call: requestType selects GET or POST in SendRequest, name becomes the action
    /// parameter, parameters may be null, and callback receives the DownloadHandler of a successful
    /// response.
    /// </summary>
    public class RequestObject
    {
        public const int GET = 1;
        public const int POST = 2;
        
        public int requestType;
        public string name;
        public List<KeyValuePair<string, string>> parameters;
        public Action<DownloadHandler> callback;

        public RequestObject(int requestType, string name, List<KeyValuePair<string, string>> parameters, Action<DownloadHandler> callback)
        {
            this.requestType = requestType;
            this.name = name;
            this.parameters = parameters;
            this.callback = callback;
        }
    }
    
    public const string SERVER_NAME = "https://game-server.example/mobile/";
    public const string SERVER_FAIL_MESSAGE = "fail";
    /// <summary>
    /// Compared with the difference of two Helpers.GetCurrentTime values, so it is in that
    /// function's units.
    /// </summary>
    public const int RESPONSE_TIMEOUT = 10;

    public DownloadHandler downloadHandler;

    /// <summary>
    /// Start time for the timeout check; it is set only while it is zero, so it keeps the time of
    /// the first send that set it.
    /// </summary>
    public int sendTime = 0;

    /// <summary>
    /// True while a request coroutine awaits its response; TryToSend does nothing while it is set,
    /// so queued requests go out one by one.
    /// </summary>
    private bool waitForResponse = false;

    /// <summary>
    /// The request most recently dequeued; ResendLastOne and connection retries send it again.
    /// </summary>
    private RequestObject lastRequest;

    private Queue<RequestObject> requestQueue = new Queue<RequestObject>();
    
    public void AcceptReward(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };


        // take_help_reward is sent as the action parameter; the device and state fields are
        // appended later by getDafaultParams.
        RequestObject request = new RequestObject(RequestObject.GET, "take_help_reward", parameters, callback);
        Add(request);
    }
    
    public void RemoveHelp(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };


        RequestObject request = new RequestObject(RequestObject.GET, "remove_user_help", parameters, callback);
        Add(request);
    }

    public void AcceptHelp(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };


        RequestObject request = new RequestObject(RequestObject.GET, "accept_user_help", parameters, callback);
        Add(request);
    }
    
    public void HelpUser(string friend_id, string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friend_id", friend_id),
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id)
        };


        RequestObject request = new RequestObject(RequestObject.GET, "help_user", parameters, callback);
        Add(request);
    }
    
    public void RequestHelp(string object_type, string object_id, string object_sub_id, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("object_type", object_type),
            new KeyValuePair<string, string>("object_id", object_id),
            new KeyValuePair<string, string>("object_sub_id", object_sub_id),
        };


        RequestObject request = new RequestObject(RequestObject.GET, "request_help", parameters, callback);
        Add(request);
    }
    
    public void GetHelpRequests(string userIds, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("user_ids", userIds)
        };


        // userIds goes out as one value, escaped by SendRequest, so the caller decides its list
        // format.
        RequestObject request = new RequestObject(RequestObject.GET, "get_help_requests", parameters, callback);
        Add(request);
    }
    
    public void GetUserLocation(string friendId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friend_id", friendId)
        };


        RequestObject request = new RequestObject(RequestObject.GET, "get_user_location", parameters, callback);
        Add(request);
    }
    
    public void AddFriend(string friendId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friend_id", friendId)
        };


        RequestObject request = new RequestObject(RequestObject.GET, "add_friend", parameters, callback);
        Add(request);
    }
    
    public void RemoveFriend(string friendId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friend_id", friendId)
        };


        RequestObject request = new RequestObject(RequestObject.GET, "remove_friend", parameters, callback);
        Add(request);
    }
    
    public void GetFriendsInformation(string friendsIds, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
        {
            new KeyValuePair<string, string>("friends_ids", friendsIds)
        };


        RequestObject request = new RequestObject(RequestObject.GET, "get_friends", parameters, callback);
        Add(request);
    }
    
    public void SetFacebookId(string facebookId, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string> ("facebook_id", facebookId)
            };


        RequestObject request = new RequestObject(RequestObject.GET, "set_facebook_id", parameters, callback);
        Add(request);
    }
    
    public void PickSave(string saveName, Action<DownloadHandler> callback)
    {
        var parameters = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string> ("save_name", saveName)
            };
        // facebook_id is added here whenever the user is logged in, while getDafaultParams also
        // requires FacebookIdIsSet; when both conditions hold, the key appears twice in the query.
        if (FB.IsInitialized && FB.IsLoggedIn)
        {
            parameters.Add(new KeyValuePair<string, string> ("facebook_id", AccessToken.CurrentAccessToken.UserId));   
        }

        RequestObject request = new RequestObject(RequestObject.GET, "pick_save", parameters, callback);
        Add(request);
    }

    public void GetVersions(Action<DownloadHandler> callback)
    {
        // A null parameter list is replaced in SendRequest by the default parameters alone.
        RequestObject request = new RequestObject(RequestObject.GET, "get_versions", null, callback);
        Add(request);
    }

    public void GetStartInformation(Action<DownloadHandler> callback)
    {
        RequestObject request = new RequestObject(RequestObject.GET, "get_configuration", null, callback);
        Add(request);
    }

    public void SendSaveToServer(string savedState, Action<DownloadHandler> callback)
    {
        // A paused save is discarded, not delayed, and its callback is not called.
        if (sendSavePaused)
        {
            return;
        }
        var parameters = new List<KeyValuePair<string, string>>() 
            {
                new KeyValuePair<string, string> ("state", savedState),
                new KeyValuePair<string, string> ("sys_info", JsonUtility.ToJson(GameState.Instance.systemInfo))
            };

        // Saves go by POST, so the state travels in a form body instead of the query string.
        RequestObject request = new RequestObject(RequestObject.POST, "save_state", parameters, callback);
        Add(request);
    }

    private void Add(RequestObject request)
    {
        requestQueue.Enqueue(request);
        // If a response is still awaited, TryToSend returns at once and this request is sent after
        // the current one succeeds.
        TryToSend();
    }

    public void ResendLastOne()
    {
        if (lastRequest == null)
        {
            return;
        }
        // Bypasses the queue and the waitForResponse check, and marks the send as a resend so a
        // successful response closes the ErrorWindow.
        SendRequest(lastRequest, true);
    }

    public void TryToSend()
    {
        // Called after each successful response; after a thrown error, waitForResponse is false,
        // but the queue moves only when TryToSend or Add is called again.
        if (requestQueue.Count == 0 || waitForResponse)
        {
            return;
        }
        var request = requestQueue.Dequeue();
        lastRequest = request;
        
        SendRequest(request);
    }

    private void SendRequest(RequestObject request, bool isResended = false)
    {
        // A requestType other than GET or POST starts nothing, and the request has already left
        // the queue.
        switch (request.requestType)
        {
            case RequestObject.GET:
                this.StartCoroutine(SendRequest(request.name, request.parameters, request.callback, isResended));
                break;
            case RequestObject.POST:
                this.StartCoroutine(SendPostRequest(request.name, request.parameters, request.callback, isResended));
                break;
        }
    }

    protected IEnumerator SendRequest(string actionName, List<KeyValuePair<string, string>> parameters, Action<DownloadHandler> callback, bool isResended = false)
    {
        string getterString = SERVER_NAME;

        if (parameters == null)
        {
            parameters = getDafaultParams();
        }
        else
        {
            // The list is copied because getDafaultParams appends to the list it gets; without the
            // copy, each resend would add the defaults again to request.parameters.
            parameters = getDafaultParams(new List<KeyValuePair<string, string>>(parameters));
        }

        // The query holds the caller's parameters, then the defaults, then action; PickSave("abc")
        // gives SERVER_NAME?save_name=abc&device=<id>&version=<v>&action=pick_save when no
        // optional defaults apply.
        parameters.Add(new KeyValuePair<string, string>("action", actionName));

        foreach (var parameter in parameters)
        {
            // The first parameter gets '?' because the string still equals SERVER_NAME, and later
            // ones get '&'; values are escaped, and a null value becomes an empty string.
            getterString += getterString == SERVER_NAME ? "?" : "&";
            getterString += string.Format("{0}={1}", parameter.Key, Uri.EscapeDataString(parameter.Value ?? ""));
        }

        if (sendTime == 0)
        {
            sendTime = Helpers.GetCurrentTime();
        }

        var www = UnityWebRequest.Get(getterString);
        waitForResponse = true;

        yield return www.Send();
        // A body equal to SERVER_FAIL_MESSAGE counts as an error even when the transport
        // succeeded.
        if (www.isError || www.downloadHandler.text == SERVER_FAIL_MESSAGE)
        {
            // Cleared before any throw, so a thrown error does not block later TryToSend calls.
            waitForResponse = false;
            if (www.error == "Cannot resolve destination host")
            {
                throw new Exception("Cannot resolve destination host");
            }
            if (www.downloadHandler.text == SERVER_FAIL_MESSAGE)
            {
                throw new Exception("Server failed");
            }
            // With sendTime 100 and now 111, 11 > 10, so a connection failure throws; at 105 the
            // request is resent instead.
            if (www.error == "Cannot connect to destination host" && Helpers.GetCurrentTime() - sendTime > RESPONSE_TIMEOUT)
            {
                throw new Exception("Response timeout");
            }
            if (www.error == "Cannot connect to destination host")
            {
                // Retries lastRequest with the same resend flag; this coroutine then ends, and the
                // new coroutine handles the outcome.
                SendRequest(lastRequest, isResended);
            }
            else
            {
                throw new Exception(www.error);
            }
        }
        else
        {
            if (isResended)
            {
                // After a successful resend, the error window is closed: in the Preloader scene it
                // is found as a child of this object, and elsewhere it comes from the GUI windows
                // dictionary.
                var isInPreloader = SceneManager.GetActiveScene().name == "Preloader";
                if (isInPreloader)
                {
                    var errorWindow = this.transform.Find("ErrorWindow").gameObject;
                    errorWindow.GetComponent<ErrorWindow>().closeWindow(false);
                }
                else
                {
                    GameManager.instance.GUI.Windows["ErrorWindow"].GetComponent<ErrorWindow>().closeWindow(false);
                }
            }
            // The callback runs while waitForResponse is still true, so requests it adds are
            // queued and then sent by the TryToSend below.
            callback(www.downloadHandler);
            waitForResponse = false;
            TryToSend();
        }
    }

    protected IEnumerator SendPostRequest(string actionName, List<KeyValuePair<string, string>> parameters, Action<DownloadHandler> callback, bool isResended = false)
    {
        if (parameters == null)
        {
            parameters = getDafaultParams();
        }
        else
        {
            parameters = getDafaultParams(new List<KeyValuePair<string, string>>(parameters));
        }
        // The action goes first in the form, before the caller and default fields; WWWForm encodes
        // the body, so values are not escaped here.
        WWWForm form = new WWWForm();

        form.AddField("action", actionName);
        foreach (var parameter in parameters)
        {
            form.AddField(parameter.Key, parameter.Value);
        }

        if (sendTime == 0)
        {
            sendTime = Helpers.GetCurrentTime();
        }

        // The POST goes to SERVER_NAME itself, with no query in the URL, unlike the GET path.
        var www = UnityWebRequest.Post(SERVER_NAME, form);
        waitForResponse = true;

        yield return www.Send();
        if (www.isError || www.downloadHandler.text == SERVER_FAIL_MESSAGE)
        {
            waitForResponse = false;
            if (www.error == "Cannot resolve destination host")
            {
                throw new Exception("Cannot resolve destination host");
            }
            // The order differs from the GET path: the timeout check comes before the server-fail
            // body check.
            if (www.error == "Cannot connect to destination host" && Helpers.GetCurrentTime() - sendTime > RESPONSE_TIMEOUT)
            {
                throw new Exception("Response timeout");
            }
            if (www.downloadHandler.text == SERVER_FAIL_MESSAGE)
            {
                throw new Exception("Server failed");
            }
            if (www.error == "Cannot connect to destination host")
            {
                

                SendRequest(lastRequest, isResended);
            }
            else
            {
                throw new Exception(www.error);
            }
        }
        else
        {
            if (isResended)
            {
                var isInPreloader = SceneManager.GetActiveScene().name == "Preloader";
                if (isInPreloader)
                {
                    var errorWindow = this.transform.Find("ErrorWindow").gameObject;
                    errorWindow.GetComponent<ErrorWindow>().closeWindow(false);
                }
                else
                {
                    GameManager.instance.GUI.Windows["ErrorWindow"].GetComponent<ErrorWindow>().closeWindow(false);
                }
            }
            callback(www.downloadHandler);
            waitForResponse = false;
            TryToSend();
        }
    }

    /// <summary>
    /// Appends to and returns the list it is given: device and version always, gcm_id when a push
    /// token exists, facebook_id when logged in with FacebookIdIsSet, and pay_sum, exp, money and
    /// diamonds once GameState is loaded. Numbers use the invariant culture, so their format does
    /// not vary with the device locale.
    /// </summary>
    private static List<KeyValuePair<string, string>> getDafaultParams(List<KeyValuePair<string, string>> inputParameters = null)
    {
        List<KeyValuePair<string, string>> parameters = inputParameters != null ? inputParameters : new List<KeyValuePair<string, string>>();

        parameters.Add(new KeyValuePair<string, string>("device", DeviceIdentifier.DeviceId));
        parameters.Add(new KeyValuePair<string, string>("version", Preloader.APP_VERSION.ToString()));

        if (AppMetricaPush.Instance.Token != null)
        {
            parameters.Add(new KeyValuePair<string, string>("gcm_id", AppMetricaPush.Instance.Token));
        }

        if (FB.IsInitialized && FB.IsLoggedIn && GameState.Instance.FacebookIdIsSet)
        {
            parameters.Add(new KeyValuePair<string, string>("facebook_id", AccessToken.CurrentAccessToken.UserId));
        }

        if (GameState.Instance.isLoaded)
        {
            parameters.Add(new KeyValuePair<string, string>("pay_sum", GameState.Instance.PaySum.ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("exp", GameState.Instance.getItemCount((int) Item.EXP).ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("money", GameState.Instance.getItemCount((int) Item.MONEY).ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("diamonds", GameState.Instance.getItemCount((int) Item.DIAMONDS).ToString(CultureInfo.InvariantCulture)));
        }

        return parameters;
    }
}
