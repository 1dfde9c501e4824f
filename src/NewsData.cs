/*
 * Serializable news item with title, text, date, image path, size and header colour, a video
 * field, a timestamp and attached mail rewards.
 */
using System;

[Serializable]
public struct NewsData
{
	public int id;
	public string title;
	public string text;
	public string imagePath;
	public string date;
	public long timestamp;

	public int imageSize;
	public int headerColor;
	public string youtube;

	public MailRewards rewards;
}
