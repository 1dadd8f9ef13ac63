/*
 * Shows a dialog where the user counts an item in up to three units, then hands the raw entries
 * back to the hosting activity. It reads the item from the JSON string extra "pcitemobject" on the
 * host activity's intent. It labels each row with its unit and hides rows whose conversion factor
 * is 1. On the update button, the three field texts go into a string dictionary passed through
 * OnSendData.SendData, and the dialog closes, leaving conversion into a quantity to the receiver.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;
using Java.Lang;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    public class CountCalculatorFragment : Android.App.DialogFragment
    {
        View frgView;
        Android.App.Dialog ld;
        /// <summary>
        /// Callback the host implements to receive the entries; the keys sent are "update",
        /// "uomcount", "boxcount" and "casecount", all holding raw field text.
        /// </summary>
        public interface OnSendData
        {
            void SendData(Dictionary<string, string> data);
        }
        OnSendData oDataSender;
        PCWarehouseItem currItem;

        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            // The host activity must implement OnSendData, or this cast throws
            // InvalidCastException when the fragment attaches.
            oDataSender = (OnSendData)activity;
        }
        public void SendData(Dictionary<string, string> data)
        {
            oDataSender.SendData(data);
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The layout is inflated here rather than in OnCreateView, and frgView is kept so
            // SetupDialog and UpdateCount can find the fields later.
            frgView= Activity.LayoutInflater.Inflate(Resource.Layout.CalculatorScreen, null);
            Android.App.AlertDialog.Builder builds = new AlertDialog.Builder(Activity);
            builds.SetTitle("Calculate Quantity");
            builds.SetView(frgView);
            ld = builds.Create();
            // Setup runs after Create so the views inside frgView exist; it deserializes its own
            // copy of the item from the intent, separate from any copy the host holds.
            SetupDialog(Activity.Intent);
            return ld;
        }

        private void SetupDialog(Intent parentIntent)
        {
            var pcitemobject = parentIntent.GetStringExtra("pcitemobject");
            var des = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(PCWarehouseItem));
            var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(pcitemobject));
            currItem = (PCWarehouseItem)des.ReadObject(ms);
            frgView.FindViewById<TextView>(Resource.Id.txttounitofmeasure).SetText(currItem.UOM + " qty:", TextView.BufferType.Normal);
            frgView.FindViewById<TextView>(Resource.Id.txttounitofmeasurecount).SetText("0", TextView.BufferType.Normal);
            // A factor of 1 means a store unit equals one base unit, so that row would only repeat
            // the base count and is hidden along with its divider.
            if (currItem.IssuePerStore == 1)
            {
                ((LinearLayout)frgView.FindViewById(Resource.Id.layquantityperstore)).Visibility = ViewStates.Gone;
                frgView.FindViewById(Resource.Id.hrlayquantityperstore).Visibility = ViewStates.Gone;
            }
            else
            {
                frgView.FindViewById<TextView>(Resource.Id.txtstoreofmeasure).SetText(currItem.StoreUOM + " qty:", TextView.BufferType.Normal);
                frgView.FindViewById<TextView>(Resource.Id.txtstoreofmeasurecount).SetText("0", TextView.BufferType.Normal);
            }
            if (currItem.IssuePerOrder == 1)
            {
                ((LinearLayout)frgView.FindViewById(Resource.Id.layquantityperorder)).Visibility = ViewStates.Gone;
                frgView.FindViewById(Resource.Id.hrlayquantityperorder).Visibility = ViewStates.Gone;
            }
            else
            {
                frgView.FindViewById<TextView>(Resource.Id.txtorderofmeasure).SetText(currItem.OrderUOM + " qty:", TextView.BufferType.Normal);
                frgView.FindViewById<TextView>(Resource.Id.txtorderofmeasurecount).SetText("0", TextView.BufferType.Normal);
            }
            frgView.FindViewById<QTButton>(Resource.Id.btnupdatecount).Click += UpdateCount;
        }

        private void UpdateCount(object sender, EventArgs e)
        {
            Dictionary<string, string> sdata = new Dictionary<string, string>();
            sdata.Add("update", "1");
            // Texts are sent unparsed, so an empty field arrives as an empty string.
            sdata.Add("uomcount", frgView.FindViewById<EditText>(Resource.Id.txttounitofmeasurecount).Text.ToString());
            sdata.Add("boxcount", frgView.FindViewById<EditText>(Resource.Id.txtstoreofmeasurecount).Text.ToString());
            sdata.Add("casecount", frgView.FindViewById<EditText>(Resource.Id.txtorderofmeasurecount).Text.ToString());
            SendData(sdata);
            Dismiss();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }

}
