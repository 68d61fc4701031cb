/*
 * Pages through tutorial slides. TutorialSlideInfo holds localization tags and resource paths and
 * turns them into text and textures on request. TutorialSlide lays out one slide's title, icon,
 * image and text, and TutorialSlideView shows slideData through a single reused TutorialSlide.
 * Every time UpdateItem rebinds that slide to a new index, the fade-in restarts: OnLayout raises
 * the item's alpha from 0 to 1.
 */
using System;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Str = Localization;

public class TutorialSlideInfo
{
	public string titleStringTag = null;
	public string[] mainTextStringTags = null;
	public string imagePath = null;
    public string iconPath = null;

	public string MainText
	{
		get
		{
            string str = String.Empty;
            // The null check sits in the loop condition, so null tags give an empty string. Each
            // tag is localized from the "tutorial" table, and the results are joined with newlines
            // but with no trailing one.
            for (int i = 0; mainTextStringTags != null && i < mainTextStringTags.Length; i++)
            {
                str += Str.Localize(mainTextStringTags[i],"tutorial");
                if (i < mainTextStringTags.Length - 1)
                    str += "\n";
            }
            return str;
        }
	}

	public string Title
	{
		get
		{
            return Str.Localize(titleStringTag,"tutorial");
        }
	}

    public Texture2D Image
    {
        get
        {
            // The texture is loaded from Resources on every read, and a failed load yields null.
            return Resources.Load(imagePath) as Texture2D;
        }
    }

    public Texture2D TitleIcon
    {
        get
        {
            return Resources.Load(iconPath) as Texture2D;
        }
    }
}

public class TutorialSlide : Control
{
    public SpriteText Title;
    public SpriteText Text;
    public Sprite Image;
    public Sprite TitleIcon;
    public Control Content;
    public Control Header;

    public override void OnLayout()
    {
        // The text is measured at its design width first, so the image's bottom border can reserve
        // the text's height plus its two vertical borders.
        Text.SetExpectedWidth(Text.DesignSize.x);
        // Images are shown at half their scaled UV size.
        Image.DesignSize = Image.ScaledUVSize() * 0.5f;
        Image.BorderMax.y = Text.DesignSize.y + Text.BorderMax.y + Text.BorderMin.y;
        TitleIcon.DesignSize = TitleIcon.ScaledUVSize() * 0.5f;
        if (Title.Text != null)
        {
            Title.DesignSize.x = EvenSize(Title.GetTextWidth(Title.Text));
        }
        // With the icon active, the title starts right after the icon's width and horizontal
        // borders; otherwise it starts at 0.
        if (TitleIcon.gameObject.activeInHierarchy)
        {
            Title.BorderMin.x = TitleIcon.DesignSize.x + TitleIcon.BorderMax.x + TitleIcon.BorderMin.x;
        }
        else
        {
            Title.BorderMin.x = 0;
        }

        Header.DesignSize.x = Header.get_sufficient_size(false, true).x;
        // Content takes the height left after the header and its vertical borders.
        Content.DesignSize.y = size.y - Header.DesignSize.y - Header.BorderMax.y - Header.BorderMin.y;
    }
}

public class TutorialSlideView : SlideView
{
	public TutorialSlideInfo[] slideData;

	protected float appearAnimation = 0;
	protected float appearAnimationTarget = 0.6f;

	protected override int ItemCount
	{
		get
		{
			return (slideData!=null ? slideData.Length : 0);
		}
	}

	public override void OnLayout()
	{
		base.OnLayout();

		// appearAnimation rises toward 0.6 at a rate driven by Time.deltaTime, and alpha is its
		// fraction of that target, so alpha runs from 0 to 1.
		MathEx.go_to(ref appearAnimation, appearAnimationTarget, Time.deltaTime);
		if (item != null)
		{
			item.alpha = appearAnimation/appearAnimationTarget;
		}
	}

	protected override void UpdateItem(int index)
	{
		// One TutorialSlide is created on first use and reused for every index; only its contents
		// change. It sits at z -10 under this view and takes the current styles.
		if (item == null)
		{
			var slideObject = Instantiate(Resources.Load("Prefabs/Interface/Tutorial/TutorialSlide")) as GameObject;
			item = slideObject.GetComponent<TutorialSlide>();
			slideObject.transform.parent = gameObject.transform;
			slideObject.transform.localPosition = new Vector3(0f,0f,-10f);
            UIUtils.ChangeStyleRecursively(slideObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

		}
		var tsv = item as TutorialSlide;
		tsv.Text.Text = slideData[index].MainText;
		tsv.Title.Text = slideData[index].Title;

        tsv.TitleIcon.SetTexture(null);

        // Resetting the fade here makes each newly shown slide fade in again.
        appearAnimation = 0f;

        var texture = slideData[index].Image;
        if (texture != null)
        {
            tsv.Image.SetActive(true);
            tsv.Image.SetTexture(texture);
            // The UV rectangle covers the whole texture, with its size in texture pixels.
            tsv.Image.uv_size = new Vector2(texture.width, texture.height);
            tsv.Image.uv_left = 0f;
            tsv.Image.uv_top = 0f;
            tsv.Image.uv_width = texture.width;
            tsv.Image.uv_height = texture.height;
        }
        else
        {
            tsv.Image.SetActive(false);
        }


        var iconTexture = slideData[index].TitleIcon;
        tsv.TitleIcon.SetTexture(iconTexture);
        if (iconTexture != null)
        {
            tsv.TitleIcon.SetActive(true);
            tsv.TitleIcon.uv_size = new Vector2(iconTexture.width, iconTexture.height);
            tsv.TitleIcon.uv_left = 0f;
            tsv.TitleIcon.uv_top = 0f;
            tsv.TitleIcon.uv_width = iconTexture.width;
            tsv.TitleIcon.uv_height = iconTexture.height;
        }
        else
        {
            tsv.TitleIcon.SetActive(false);
        }
	}

}
