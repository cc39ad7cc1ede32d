/*
 * Shows one virtual currency balance by putting it into the label's original text, polling the
 * inventory service on a timer while logged in. Auth login and logout events restart or stop the
 * timer, and on logout a login-required message replaces the placeholder. Each poll fetches all
 * balances and picks the one matching the configured SKU.
 */
using TMPro;
using UnityEngine;
using Xsolla.Inventory;
using Xsolla.Core;

public class VirtualCurrencyView : MonoBehaviour
{
    [SerializeField]
    private string _sku;

    [SerializeField]
    private TMP_Text _view;

    [SerializeField]
    private string _symbolToReplace;

    [SerializeField]
    private string _loginRequiredMsg;

    [SerializeField, SnapRange(1f, 30, 0.5f)]
    private float _refreshDelay;

    private const string _logStart = "[VirtualCurrencyView]";
    private string _startText;

    private bool _timerActive;
    private float _timePassed;

    private void Start()
    {
        // The original text is the template, and every later update substitutes into it rather
        // than into the current text.
        _startText = _view.text;

        if (Auth.Instance != null)
        {
            Auth.Instance.LoginFinished += OnLoginFinished;
            Auth.Instance.LogoutHappened += OnLogoutHappened;
        }

        if (Auth.ExistsAndLoggedIn == false)
        {
            OnLogoutHappened();
            return;
        }

        _timerActive = true;
    }

    private void OnDestroy()
    {
        if(Auth.Instance != null)
        {
            Auth.Instance.LoginFinished -= OnLoginFinished;
            Auth.Instance.LogoutHappened -= OnLogoutHappened;
        }
    }

    private void OnLoginFinished()
    {
        _view.text = _startText;
        _timerActive = true;
        _timePassed = 0f;
    }

    private void OnLogoutHappened()
    {
        _view.text = _startText.Replace(_symbolToReplace, _loginRequiredMsg);
        _timerActive = false;
        _timePassed = 0f;
    }

    private void Update()
    {
        if(_timerActive == false)
        {
            return;
        }

        // A refresh fires on the frame after the delay is reached and the counter restarts from
        // zero, so requests run about every delay seconds.
        if(_timePassed >= _refreshDelay)
        {
            _timePassed = 0f;
            RefreshBalance();
            return;
        }

        _timePassed += Time.deltaTime;
    }

    private void RefreshBalance()
    {
        XsollaInventory.GetVirtualCurrencyBalance(GetVirtualCurrency, (Error error) => 
        {
            // RefreshBalance is handed to the token refresher as its retry action, and failures it
            // reports are logged.
            TokenAutoRefresher.Check(error, (Error refrErr) => 
            {
                Logger.LogError($"{_logStart} {refrErr}", this);
            }, RefreshBalance); 
        }, null);
    }

    private void GetVirtualCurrency(VirtualCurrencyBalances allCurrencies)
    {
        VirtualCurrencyBalance results = null;

        for (int i = 0; i < allCurrencies.items.Length; i++)
        {
            if(allCurrencies.items[i].sku == _sku)
            {
                results = allCurrencies.items[i];
                break;
            }
        }

        // A missing SKU only logs and leaves the text as it was.
        if(results == null)
        {
            Logger.Log($"[VirtualCurrencyView] There is no currency with sku {_sku}!");
            return;
        }

        UpdateView(results);
    }

    private void UpdateView(VirtualCurrencyBalance balance)
    {
        _view.text = _startText.Replace(_symbolToReplace, balance.amount.ToString());
    }
}
