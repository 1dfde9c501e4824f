/*
 * Shared static helpers and extension methods for list bounds, number, time and date formats,
 * colours, layers, child cleanup, list rows, banners, rect offsets, scrolling, file saving,
 * encoding and hashing, and opening external pages. None holds state apart from the Unix epoch
 * both timestamp conversions share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Functions
{
	static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static bool IsIndexValid<T>(this IList<T> list, int index)
	{
		// A null list gives false instead of throwing.
		return list != null && index >= 0 && index < list.Count;
	}

	public static bool IsInRange(float value, float target, float range)
	{
		return Mathf.Abs(value - target) <= range;
	}

	public static float UnclampedLerp(float a, float b, float t)
	{
		// t is not clamped: a=0, b=10, t=1.5 gives 15.
		return a + (b - a) * t;
	}

	public static string FormatToCurrency(this int value)
	{
		// N0 with invariant culture: 1234567 becomes "1,234,567" on any device.
		return value.ToString("N0", CultureInfo.InvariantCulture);
	}

	public static string FormatToCurrency(float value)
	{
		// Mathf.RoundToInt sends halves to the even integer, so 2.5 shows as "2".
		return FormatToCurrency(Mathf.RoundToInt(value));
	}

	// hours: show an hours part (else minutes take all). units: "1h 5m 3s" leaving out zero parts, else
	// "1:05:03". pad: two digits in the leading part too ("01:05:03").
	public static string FormatToTime(int seconds, bool hours, bool units, bool pad)
	{
		// Negative input shows as zero.
		seconds = Mathf.Max(seconds, 0);
		int h = hours ? seconds / 3600 : 0;
		// 3725 with hours gives h=1, m=2, s=5: "1h 2m 5s" or "1:02:05"; without hours m=62, giving
		// "62:05".
		int m = (seconds - h * 3600) / 60;
		int s = seconds % 60;
		if (units)
		{
			// Zero seconds still shows "0s" because of the seconds==0 case.
			string text = (h > 0 ? h + "h " : "") + (m > 0 ? m + "m " : "") + (s > 0 || seconds == 0 ? s + "s" : "");
			// Drops the trailing space left when the seconds part is empty, so 120 gives "2m".
			return text.TrimEnd();
		}
		string lead = pad ? "00" : "0";
		return hours ? h.ToString(lead) + ":" + m.ToString("00") + ":" + s.ToString("00") : m.ToString(lead) + ":" + s.ToString("00");
	}

	public static double ToUnixTimestamp(DateTime date)
	{
		return (date.ToUniversalTime() - epoch).TotalSeconds;
	}

	public static DateTime UnixTimeStampToDateTime(long timestamp)
	{
		// The result is in the device's local time.
		return epoch.AddSeconds(timestamp).ToLocalTime();
	}

	public static string ConvertDateTimeToDate(string dateTime)
	{
		// Parsing follows the device culture; the output is always day.month.year.
		return DateTime.Parse(dateTime).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
	}

	public static string ColorToHexString(Color color)
	{
		Color32 c = color;
		// Alpha is dropped; the result is "RRGGBB" with no leading '#'.
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
	}

	public static void SetColorAlpha(this Graphic graphic, float alpha)
	{
		Color c = graphic.color;
		c.a = alpha;
		graphic.color = c;
	}

	public static void SetColorRGB(Graphic graphic, float r, float g, float b)
	{
		graphic.color = new Color(r, g, b, graphic.color.a);
	}

	public static void SetLayerRecursive(GameObject go, int layer)
	{
		SetLayerRecursive(go.transform, layer);
	}

	public static void SetLayerRecursive(Transform root, int layer)
	{
		root.gameObject.layer = layer;
		for (int i = 0; i < root.childCount; i++)
		{
			SetLayerRecursive(root.GetChild(i), layer);
		}
	}

	// Destroys the children of parent, keeping the first keepFirst of them.
	public static void RemoveAllChildren(Transform parent, int keepFirst)
	{
		// Destroy is deferred to the end of the frame, so childCount stays the same during the
		// loop; keepFirst at or above childCount removes nothing.
		for (int i = parent.childCount - 1; i >= keepFirst; i--)
		{
			UnityEngine.Object.Destroy(parent.GetChild(i).gameObject);
		}
	}

	// A list row: a copy of prefab under parent at scale one.
	public static T AddItem<T>(Transform prefab, Transform parent) where T : Component
	{
		Transform t = UnityEngine.Object.Instantiate(prefab);
		t.SetParent(parent);
		// SetParent keeps the world transform, which changes local scale under a scaled parent, so
		// it is reset here.
		t.localScale = Vector3.one;
		return t.GetComponent<T>();
	}

	// Shows banner for time seconds of real time.
	public static IEnumerator ShowBanner(GameObject banner, float time)
	{
		banner.SetActive(true);
		yield return new WaitForSeconds(time, true);
		banner.SetActive(false);
	}

	// Offsets from the parent's edges (positive inwards).
	public static void SetRect(RectTransform rect, float left = 0f, float top = 0f, float right = 0f, float bottom = 0f)
	{
		rect.offsetMin = new Vector2(left, bottom);
		// SetRect(r, 10, 20) gives offsetMin (10,0) and offsetMax (0,-20).
		rect.offsetMax = new Vector2(-right, -top);
	}

	// Moves the scroll content so that target sits at the viewport's origin.
	public static void ScrollTo(ScrollRect scroll, RectTransform target)
	{
		// Forces layout first so the positions read below are current.
		Canvas.ForceUpdateCanvases();
		Vector2 offset = (Vector2)scroll.transform.InverseTransformPoint(scroll.content.position) - (Vector2)scroll.transform.InverseTransformPoint(target.position);
		if (!scroll.horizontal)
		{
			// An axis that cannot scroll keeps its current position.
			offset.x = scroll.content.anchoredPosition.x;
		}
		if (!scroll.vertical)
		{
			offset.y = scroll.content.anchoredPosition.y;
		}
		scroll.content.anchoredPosition = offset;
	}

	public static string GetRewardChestSpriteNameByIndex(int index)
	{
		return "RewardChest_" + index;
	}

	public static void SaveTextureToFile(Texture2D texture, string urlPath)
	{
		// urlPath is appended with no separator, so it must begin with one.
		string path = Application.persistentDataPath + urlPath;
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, texture.EncodeToPNG());
	}

	public static string Base64Encode(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static string SHA1HashStringForUTF8String(string text)
	{
		using (SHA1 sha = SHA1.Create())
		{
			// Lowercase hex with no dashes, 40 characters.
			return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
		}
	}

	public static void RateGame()
	{
		Application.OpenURL("market://details?id=com.example.game");
	}

	public static void MailUs()
	{
		// The subject carries the player id, percent-encoded for the URI.
		Application.OpenURL("mailto:support@example.com?subject=" + Uri.EscapeDataString("Support, player " + Singleton<GameSettings>.Instance.playerData.id));
	}

	public static void RegisterForNotifications()
	{
		Notifications.Register();
	}
}
