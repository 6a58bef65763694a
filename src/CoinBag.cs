using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The purse over the ruler. Its BagCoin children show the ruler's coins: each new coin drops in
/// from above; up to capacity they stack in the bag, the rest are laid out loose and fall out, and a
/// coin that falls out is dropped from the ruler's wallet. The bag shows while a payable is selected.
/// </summary>
public class CoinBag : MonoBehaviour
{
    public int capacity = 40;
    public Vector3 offset = new Vector3(0f, 1.5f, 0f);
    public float dropHeight = 0.5f;
    public bool hide;

    public Player player;

    BagCoin[] _coins;
    readonly List<BagCoin> _inBag = new List<BagCoin>();
    bool _visible;

    void Awake()
    {
        _coins = GetComponentsInChildren<BagCoin>(true);
        foreach (var coin in _coins)
        {
            coin.gameObject.SetActive(false);
            coin.bag = this;
        }
        SetVisible(false);
    }

    void LateUpdate()
    {
        if (player != null)
        {
            transform.position = player.transform.position + offset;
        }
    }

    public void Show()
    {
        CancelInvoke("Hide");
        SetVisible(!hide);
    }

    public void HideLater(float delay)
    {
        CancelInvoke("Hide");
        Invoke("Hide", delay);
    }

    void Hide()
    {
        SetVisible(false);
    }

    void SetVisible(bool visible)
    {
        _visible = visible;
        foreach (var sprite in GetComponentsInChildren<SpriteRenderer>(true))
        {
            sprite.enabled = visible;
        }
    }

    /// <summary>
    /// Coins taken away leave from the top; with no free BagCoin left, the rest are shown as fallen
    /// ones are put away.
    /// </summary>
    public void ShowCoins(int count)
    {
        while (_inBag.Count > count)
        {
            _inBag[_inBag.Count - 1].gameObject.SetActive(false);
            _inBag.RemoveAt(_inBag.Count - 1);
        }
        while (_inBag.Count < count)
        {
            var coin = Array.Find(_coins, c => !c.gameObject.activeSelf);
            if (coin == null)
            {
                break;
            }
            int n = _inBag.Count;
            coin.transform.position = transform.position + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), dropHeight, 0f);
            coin.gameObject.SetActive(true);
            // It drops in from rest, not with the speed it last fell at.
            coin.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            // A coin that fell out before comes back with its collider off and faded out.
            coin.GetComponentInChildren<Collider2D>(true).enabled = true;
            coin.GetComponent<SpriteFX>().alpha = 1f;
            coin.GetComponent<SpriteRenderer>().enabled = _visible;
            coin.Reset(n % 2 == 1, n, n < capacity);
            _inBag.Add(coin);
        }
    }

    public void CoinFell(BagCoin coin)
    {
        _inBag.Remove(coin);
        StartCoroutine(PutAway(coin));
        Controllers.achievementController.SetFlag(AchievementController.Flag.CoinFellOut);
        player.CoinFellFromBag();
    }

    IEnumerator PutAway(BagCoin coin)
    {
        yield return new WaitForSeconds(0.5f);
        coin.gameObject.SetActive(false);
        player.GetComponent<Wallet>().ShowCoinBag();
    }
}
