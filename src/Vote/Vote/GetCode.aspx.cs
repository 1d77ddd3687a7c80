/*
 * Each request makes a new random code, stores it in Session["GetCode"] and sends it as a 64×24
 * black-on-white PNG. The new code replaces the previous one, so only the latest image sent
 * matches the session.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Vote.Vote
{
    /// <summary>The picture code that Poll_M asks for: four random digits drawn into a PNG, kept in Session["GetCode"].</summary>
    public class GetCode : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The upper bound of Next is exclusive, so codes run from 1000 to 9999.
            string code = new Random().Next(1000, 10000).ToString();
            Session["GetCode"] = code;
            using (var bmp = new Bitmap(64, 24))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold))
            using (var png = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(code, font, Brushes.Black, 4, 2);
                bmp.Save(png, ImageFormat.Png);
                Response.ContentType = "image/png";
                Response.Cache.SetNoStore();
                Response.BinaryWrite(png.ToArray());
            }
        }
    }
}
