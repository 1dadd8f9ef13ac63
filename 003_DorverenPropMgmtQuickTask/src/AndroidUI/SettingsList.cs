/*
 * Lists the stored tenant ids and opens, adds or deletes tenant profiles. When started with
 * CalledFrom set to "_login", it instead hands the chosen id back to the caller.
 * GetTenantProfileSettingsList passes "tenantid" to Lookup.GetSQLiteLookupDataList, wraps each
 * returned Id in a ProfileSetting and stores the list in TenantProfileSettings. OnCreate binds the
 * initially empty list. OnStart reloads from storage on every start, registers the context menu
 * and rebinds through SetupListView, so the list is fresh on returning from the detail screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content.PM;
using Android.Content;
using Android.Views;
using Dorveren.PropMgmt.QuickTask.Model;
using Dorveren.PropMgmt.QuickTask.Shared;
using Dorveren.IPM.QuickTask.DataAccess;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class SettingsList : QuickTaskBaseActivity
    {
        string TenantId = "";
        /// <summary>
        /// Row source for the list and the context menu, indexed by adapter position;
        /// GetTenantProfileSettingsList replaces it on each load.
        /// </summary>
        List<ProfileSetting> TenantProfileSettings = new List<ProfileSetting>();
        string CalledFrom = "";
        LinearLayout llBusyView;
        ProgressDialog pb;

        string sMessage = "";
        public List<LookupData> LookupTableData = new List<LookupData>();

		public ProfileSetting CurrentProfileSetting;
        public QTProfileData CurrentQTProfileData;

        ListView TenantProfileSettingslistview;

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            
            // "_login" switches the screen into picker mode: item taps return a result and the Add
            // menu item is hidden.
            CalledFrom = Intent.GetStringExtra("CalledFrom");

			SetContentView(Resource.Layout.settingslistscreen);

			ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // At this point TenantProfileSettings is the empty initial list; this call mainly
            // assigns TenantProfileSettingslistview, which CreateListViewAdapter later registers
            // for the context menu.
            SetupListView();
        }

        void SetupListView()
        {
            if (TenantProfileSettings != null)
            {
                TenantProfileSettingslistview = FindViewById(Resource.Id.settingslistview) as ListView;

                TenantProfileSettingslistview.Adapter = new SettingsListAdapter(this, TenantProfileSettings);
				TenantProfileSettingslistview.FastScrollEnabled = true;
                // SetupListView runs again on every reload, so the handler is removed before it is
                // attached.
                TenantProfileSettingslistview.ItemClick -= HandleItemClick;
                TenantProfileSettingslistview.ItemClick += HandleItemClick;
                // Fast scroll is kept always visible only when there are more than 15 tenants, for
                // example 16 or more.
                if (TenantProfileSettings.Count > 15)
                {
                    TenantProfileSettingslistview.FastScrollAlwaysVisible = true;
                }
            }
        }


		protected override void OnStart()
		{
			base.OnStart();

            // The overlay is looked up again on every start, and it stays visible until
            // CreateListViewAdapter hides it.
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.llBusyViewSettingslist) as LinearLayout;
            llBusyView.Visibility = Android.Views.ViewStates.Visible;

            string sTitle = "Tenant";

            CommonFunctions.CustomizeActionBar(this, sTitle, false);

            // Reloading here on every OnStart is what refreshes the list after a profile has been
            // added or edited on the detail screen.
            CreateListViewAdapter();

		}
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);

			Android.Views.IMenuItem oAddMenuItem = menu.FindItem(Resource.Id.quicktaskAdd);
			// The Add item is hidden in picker mode and shown otherwise.
			oAddMenuItem.SetVisible(CalledFrom != "_login");
			oAddMenuItem.SetIcon(Resource.Drawable.ic_menu_add_tenant);
			oAddMenuItem.SetTitle("Add");

			return true;
		}
        public override void QTRightItemClicked()
		{
			// An empty id starts the detail screen with no extras.
			AddEditTenantProfile("");
		}
		public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu(menu, v, menuInfo);

			MenuInflater inflater = new MenuInflater(this);
			if (v.Id == Resource.Id.settingslistview)
			{
				inflater.Inflate(Resource.Menu.settingslistcontextmenu, menu);
			}
		}
		public override bool OnContextItemSelected(IMenuItem item)
		{
			// The context menu was registered on the ListView, so MenuInfo carries the
			// long-pressed row position.
			AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)item.MenuInfo;

			switch (item.ItemId)
			{
				case Resource.Id.contextmenudelete:
					// The position indexes TenantProfileSettings, which is the same list the
					// adapter was built from.
					DeleteSelectedProfile(TenantProfileSettings[info.Position].ti);
					return true;
			}
			return base.OnContextItemSelected(item);
		}
	    private void DeleteSelectedProfile(string tenantid)
	    {
            // The record is removed through DataAccess.DeleteData before the list is rebuilt, so
            // the reload no longer contains it.
            DataAccess.DeleteData(tenantid);

			llBusyView = FindViewById(Resource.Id.llBusyViewSettingslist) as LinearLayout;
			llBusyView.Visibility = Android.Views.ViewStates.Visible;

            ReloadList();
        }

        void CreateListViewAdapter()
        {
            try
            {
                TenantProfileSettings = GetTenantProfileSettingsList();

                if (TenantProfileSettings != null)
                {
                    // This registers the view assigned by the SetupListView call in OnCreate.
                    RegisterForContextMenu(TenantProfileSettingslistview);

                    SetupListView();
                }

                llBusyView.Visibility = Android.Views.ViewStates.Gone;
            }
            catch (Exception ex)
            {
                llBusyView.Visibility = Android.Views.ViewStates.Gone;
                System.Console.WriteLine(ex.Message);
            }
        }		
        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
            // Each row's ti is its tenant id.
            var item = TenantProfileSettings[e.Position].ti;

            if (CalledFrom == "_login")
            {
                // In picker mode the id is returned under "tenantid" with Result.Ok, and the
                // screen closes.
                Intent i = new Intent();
                i.PutExtra("tenantid", item.ToString());
                SetResult(Result.Ok, i);
                Finish();
            }
            else
            {
                AddEditTenantProfile(item.ToString());
            }
        }

        /// <summary>
        /// Dismisses the progress dialog if one exists, then shows whatever text sMessage holds.
        /// </summary>
        public void resetscreen()
        {
            if (pb != null)
            {
                pb.Dismiss();
            }

            CommonFunctions.ShowMessage(sMessage, this, false);
        }
        private void ReloadList()
        {
            // The return value is only checked for null. SetupListView reads
            // TenantProfileSettings, which the call has already updated as a side effect.
            if (GetTenantProfileSettingsList() != null)
            {
				SetupListView();
				llBusyView.Visibility = Android.Views.ViewStates.Gone;
            }
		}

        void AddEditTenantProfile(string tenantid)
        {
            Intent settingsdetailsview = null;

            settingsdetailsview = new Intent(this, typeof(SettingsDetailActivity));
			settingsdetailsview.AddFlags(ActivityFlags.ClearTop);

            // With an empty id no extras are added, so the detail screen receives neither
            // AddEditView nor tenantid.
            if (tenantid != "")
            {
                settingsdetailsview.PutExtra("AddEditView", tenantid == "" ? "A" : "E");
                settingsdetailsview.PutExtra("tenantid", tenantid);
            }

            this.StartActivity(settingsdetailsview);
        }

        public List<ProfileSetting> GetTenantProfileSettingsList()
        {
            if (LookupTableData != null && LookupTableData.Count > 0)
            {
                // The lookup list is emptied before it is passed to GetSQLiteLookupDataList, so a
                // reload starts without the previous rows.
                LookupTableData.RemoveAll(i => true);
            }
            LookupTableData = new Lookup().GetSQLiteLookupDataList(LookupTableData, "tenantid");
            List<ProfileSetting> TenantProfileSettingData = new List<ProfileSetting>();
            
            foreach (LookupData thisLookupData in LookupTableData)
            {
                TenantProfileSettingData.Add(new ProfileSetting() { ti = thisLookupData.Id });
            }

            // Storing the result in the field is needed by ReloadList, which discards the return
            // value.
            TenantProfileSettings = TenantProfileSettingData;
            return TenantProfileSettingData;
        }
    }
}
