/*
 * Runs a two-step Twitter OAuth sign-in on background tasks and posts each result back to the
 * calling thread. get_launch_url starts OAuth and keeps the service and OAuth state in fields.
 * enter_code must come after it, finishing with the user's code and saving the credentials into
 * the profile.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Base;
using QuameRio;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin;
using Zalsabex.Twitter;
using Zalsabex;
using Zalsabex.Client;

namespace Eldelin.Client {
    public class TwitterAuth {
	private	Profile		_profile;
	private	Twitter		_svc;
	private	Twitter.OAuth	_oauth;

	public TwitterAuth(Profile profile) {
	    _profile=profile;
	}
        public void get_launch_url(Action<string,string> cb) {
            CallingThread
		cx=CallingThread.Current;
	    _svc=new Twitter();

            Task.Run(async () => {
		    try {
			var res=await _svc.StartOAuth(CancellationToken.None);
			if (res.IsFailure)
			    cx.Post(() => { cb(res.Status,null); });
			else {
			    _oauth=res.Value;
			    cx.Post(() => { cb(Status.Success,_svc.RequestOAuthUrl(res.Value)); });
			}
		    } catch {
			cx.Post(() => { cb(Status.UnexpectedError,null); });
		    }
		}
	    );
	}
	public void enter_code(string code,Action<string> cb) {
	    var	cx=CallingThread.Current;
	    Task.Run(async () => {
		    try {
			var res=await _svc.FinishOAuth(_oauth,code,CancellationToken.None);
			cx.Post(() => {
				// On success, the callback gets the status of the profile edit rather than the
				// OAuth status.
				if (res.IsSuccess)
				    _profile.Edit(new ProfileEdit { TwitterAuth=_svc.Credentials },
						  (rese) => { cb(rese.Status); }
				    );
				else
				    cb(res.Status);
			    }
			);
		    } catch {
			cx.Post(() => { cb(Status.UnexpectedError); });
		    }
		}
	    );
	}
    }
}
