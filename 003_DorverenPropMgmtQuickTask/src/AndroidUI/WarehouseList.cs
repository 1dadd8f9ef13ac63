/*
 * Lists warehouses for physical counting and starts or resumes a count at the tapped warehouse.
 * OnStart shows the busy view, sets the title and loads the list over IONAPI or a direct
 * HttpWebRequest. WarehouseService parses the reply into the shared Warehouses list, which is
 * bound to WarehouseListAdapter; the adapter also supplies a first-letter fast-scroll index.
 * Tapping a warehouse with a count in progress opens WareHouseCountActivity at once; any other
 * warehouse first needs a confirmation, after which ActAfterConfirmation posts a new count and
 * opens that screen on success. The save methods share the pb spinner and the sMessage text with
 * resetscreen, which closes the spinner and shows the message after a failure.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Dorveren.PropMgmt.QuickTask.Shared;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "")]
    public class WarehouseList : QuickTaskBaseActivity
    {
        /// <summary>
        /// Rows behind the list; the adapter, the tap handler and the confirmation dialog all read
        /// it by position.
        /// </summary>
        List<Model.Warehouse> Warehouses = new List<Model.Warehouse>();

        private String CalledFrom = "";
        private LinearLayout llBusyView;
        /// <summary>
        /// Spinner opened by ActAfterConfirmation; a successful save dismisses it, and resetscreen
        /// dismisses it after a failure.
        /// </summary>
        private ProgressDialog pb;
        /// <summary>
        /// Text handed from a save or load to resetscreen; ProcessResponse also stores the reply
        /// body here.
        /// </summary>
        private String sMessage = "";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            CalledFrom = Intent.GetStringExtra("CalledFrom");

            SetContentView(Resource.Layout.LayoutListing);
            ActionBar.SetIcon(Android.Resource.Color.Transparent);
        }

        /// <summary>
        /// Builds a new adapter on each call, so the section index made in the adapter's
        /// constructor reflects the rows present now; skipped entirely when Warehouses is null.
        /// </summary>
        private void SetupListView()
        {
            if (Warehouses != null)
            {
                ListView listviewWarehouses = FindViewById(Resource.Id.lv) as ListView;
                listviewWarehouses.Adapter = new WarehouseListAdapter(this, Warehouses);
                listviewWarehouses.FastScrollEnabled = true;
                // The -= then += pair leaves exactly one ItemClick handler, however many loads
                // have run.
                listviewWarehouses.ItemClick -= HandleItemClick;
                listviewWarehouses.ItemClick += HandleItemClick;
                // The fast-scroll thumb is forced visible only above 15 rows: with 16 rows it
                // stays on screen, while with 15 it appears only during scrolling.
                if(Warehouses.Count > 15)
                    listviewWarehouses.FastScrollAlwaysVisible = true;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            llBusyView = null;
            llBusyView = FindViewById(Resource.Id.progressBar) as LinearLayout;
            llBusyView.Visibility = ViewStates.Visible;

            // The switch has only a default case, so every CalledFrom value gives the title
            // "Count".
            string strTitleTouse = "Count";
            switch (CalledFrom)
            {
                default:
                    strTitleTouse = "Count";
                    break;
            }

            CommonFunctions.CustomizeActionBar(this, strTitleTouse, false);

            // Runs on every start, so the warehouse list and the in-progress flags are refreshed
            // whenever the screen comes back.
            CreateListViewAdapter();
        }

        private async void CreateListViewAdapter()
        {
            try
            {
                // A failed load returns null; the list already shown is kept, so a tap still
                // finds its row.
                if (CommonFunctions.UseMingle(this))
                {
                    //uses IONAPI                    
                    Warehouses = await GetWarehousesListIONAPI() ?? Warehouses;
                }                
                else
                {
                    //uses direct HttpWebRequest                    
                    Warehouses = await GetWarehousesList() ?? Warehouses;
                }
                // Bound after each load, so the adapter and its section index see the loaded rows.
                SetupListView();

                llBusyView.Visibility = ViewStates.Gone;
            }
            catch (Exception e)
            {
                // Exceptions that escape the loaders are only logged here; the user sees no
                // message.
                llBusyView.Visibility = ViewStates.Gone;
                Console.WriteLine(e.Message);
            }
        }

        private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The warehouse's KeyGUID, not its displayed WarehouseID, identifies it to the save
            // request and to the count screen.
            String wKey = Warehouses[e.Position].KeyGUID;
            //confirm if they want to start new PC at selected WH
            if (Warehouses[e.Position].IsPCInProgress)
            {
                // A count already running skips the confirmation and opens the count screen
                // directly.
                EditPhysicalCountAtWarehouse(wKey.ToString());
            }
            else
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);            
                builder.SetTitle(Resource.String.combinedSysApplicationName);
                // Not cancelable: the back key and touches outside the dialog do not close it, so
                // the user has to answer Yes or No.
                builder.SetCancelable(false);
                builder.SetMessage("Are you sure you want to start physical counting at warehouse " + Warehouses[e.Position].WarehouseID + "?");
                builder.SetNegativeButton("No", (s, args) =>
                {

                    return;
                });

                // Reads Warehouses[e.Position] when Yes is pressed, not when the row was tapped. A
                // count starts only when WHItemCount > 0; with 0 items a message asks for another
                // warehouse and nothing is saved.
                builder.SetPositiveButton("Yes", (s, args) =>
                {
                    if (Warehouses[e.Position].WHItemCount > 0)
                    {
                        ActAfterConfirmation("Setting up basic data...", wKey.ToString());
                    }
                    else
                    {
                        CommonFunctions.ShowMessage("No warehouse items exist for Warehouse ID: " + Warehouses[e.Position].WarehouseID + ". Please select another warehouse.",this, false);
                    }

                });

                Dialog dialog = builder.Create();
                dialog.Show();
            }
        }  

        //call to add new PC and load default warehouse items
        public async void ActAfterConfirmation(string waitmessage, string NewCountWHKey)
        {
            // The spinner stays up across the await. On success the save method has already
            // dismissed it before the count screen opens; on failure resetscreen dismisses it and
            // shows sMessage. Being async void, this returns to the dialog handler without
            // waiting.
            pb = new ProgressDialog(this);
            pb.Indeterminate = true;
            pb.SetProgressStyle(ProgressDialogStyle.Spinner);
            pb.SetTitle(Resource.String.combinedSysApplicationName);
            pb.SetMessage(waitmessage);          
            pb.Show();
            // The same UseMingle choice as the list load decides which save method posts the new
            // count.
            if (CommonFunctions.UseMingle(this))
            {
                //uses IONAPI
                if (await SaveNewPCIONAPI(NewCountWHKey))
                {
                    EditPhysicalCountAtWarehouse(NewCountWHKey);
                }else {
                    resetscreen();
                }                                
            }
            else { 
                //uses direct HttpWebRequest              
                if (await SaveNewPC(NewCountWHKey))
                {
                    EditPhysicalCountAtWarehouse(NewCountWHKey);
                }
                else
                {
                   resetscreen();
                }
            }  
        }

        /// <summary>
        /// Dismisses the spinner if one was created, then shows whatever sMessage holds at that
        /// moment.
        /// </summary>
        public void resetscreen(){
            if (this.pb != null)
                { this.pb.Dismiss(); }

            CommonFunctions.ShowMessage(sMessage, this, false);
        }


        /// <summary>
        /// Direct transport for starting a count: it POSTs a WarehousePC JSON body, which carries
        /// only the warehouse key, to "WarehousePC" with "action=add". It returns true once a reply
        /// passes the session check and ProcessResponse reads it; failures set sMessage and return
        /// false.
        /// </summary>
        public async Task<bool> SaveNewPC(string NewCountWHKey)
        {
            try
            {
                Model.WarehousePC wphpc = new Model.WarehousePC();
                wphpc.WarehouseKeyGUID = NewCountWHKey;

                MemoryStream stream1 = new MemoryStream();
                // DataContractJsonSerializer writes the object into the memory stream as JSON
                // text.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Model.WarehousePC));
                ser.WriteObject(stream1, wphpc);

                // Rewinds the stream after writing; without this the reader would start at the end
                // and send an empty body.
                stream1.Position = 0;
                StreamReader sr = new StreamReader(stream1);

                HttpWebRequest client;
                client = XPlatCommon.PELDEVIOWebRequest("POST", //GET or POST
                                                     "WarehousePC",
                                                     "action=add",
                                                     "application/json",
                                                     CommonFunctions.GetCookies(),
                                                     CommonFunctions.AMSIURL(this));

                // The body is written and the writer closed before GetResponseAsync, so the full
                // request goes out before the reply is awaited.
                using (var streamWriter = new StreamWriter(client.GetRequestStream()))
                {
                    streamWriter.Write(sr.ReadToEnd());
                    streamWriter.Close();
                }
                      
                HttpWebResponse httpRes = (HttpWebResponse)await client.GetResponseAsync();

                // An invalid session shows its own message, redirects to login on dismissal and
                // returns false, so the caller runs resetscreen.
                if (CommonFunctions.SessionIsNotValid(httpRes))
                {
                    var builder2 = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    builder2.DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                        return;
                    };

                    return false;
                }

                return ProcessResponse(httpRes);                
            }
            catch (WebException wex)
            {
                // WebException, raised for error status codes or network failures, is turned into
                // text by the Legacy helper; other exceptions go through GetErrorMessage, and the
                // login flag it sets is not used.
                sMessage = XPlatCommon.GetCustomWebResponseExceptionLegacy(wex);
                return false;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }

        /// <summary>
        /// IONAPI transport for starting a count: the same JSON body, posted to
        /// "/WarehousePC?action=add" through PostAuthorizedData.
        /// </summary>
        public async Task<bool> SaveNewPCIONAPI(string NewCountWHKey)
        {
            try
            {               
                Model.WarehousePC wphpc = new Model.WarehousePC();
                wphpc.WarehouseKeyGUID = NewCountWHKey;

                MemoryStream stream1 = new MemoryStream();
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Model.WarehousePC));
                ser.WriteObject(stream1, wphpc);

                stream1.Position = 0;
                StreamReader sr = new StreamReader(stream1);

                string reqToken = "/WarehousePC?action=add"; 

                String strWebMessage = null;
                strWebMessage = await XPlatCommon.PostAuthorizedData(reqToken, XPlatCommon.HttpContentTypes.JSON, sr.ReadToEnd(), "POST");
                // The helper answers an expired session or a refused request with the text
                // "unauthorized" or "badrequest" instead of throwing; like a missing reply, the
                // count was not created, so sMessage says so and the caller shows it. Any other
                // reply closes the spinner, as the direct path does.
                if (strWebMessage == null || strWebMessage == "unauthorized" || strWebMessage == "badrequest")
                {
                    // Only "unauthorized" maps to "Invalid session."; a null reply and
                    // "badrequest" both get the generic text.
                    sMessage = strWebMessage == "unauthorized" ? "Invalid session." : "The physical count was not started.";
                    return false;
                }

                if (this.pb != null) { this.pb.Dismiss(); }

                return true;
            }
            catch (WebException wex)
            {
                // Here WebExceptions are turned into text by the New helper, while the direct path
                // uses the Legacy one.
                sMessage = XPlatCommon.GetCustomWebResponseExceptionNew(wex);
                return false;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }

        }

        /// <summary>
        /// Reads the direct POST reply into sMessage and closes the spinner. A reply that is read
        /// at all counts as success, whatever its content.
        /// </summary>
        public bool ProcessResponse(HttpWebResponse httpRes) {
        
            try
            {
                // The body is read in full before Close releases the response stream.
                String strWebResp = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();
 
                sMessage = strWebResp;
  
                if (this.pb != null) { this.pb.Dismiss(); }                
   
                return true;
            }
            catch (WebException wex)
            {
                sMessage = XPlatCommon.GetCustomWebResponseExceptionLegacy(wex);
                return false;
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                return false;
            }
        }


        /// <summary>
        /// Opens the count screen for the warehouse key, passed under the "warehouseid" extra;
        /// ClearTop brings an existing count screen in the task to the top instead of stacking
        /// another.
        /// </summary>
        private void EditPhysicalCountAtWarehouse(String whguid)
        {
            Intent intent = null;
            intent = new Intent(this, typeof(WareHouseCountActivity));
            intent.PutExtra("warehouseid", whguid.ToString());
            intent.AddFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }


        
        /// <summary>
        /// Direct transport: a GET of "WarehousePC" with no parameters, sent with the stored
        /// cookies to the base URL from AMSIURL.
        /// </summary>
        public async Task<List<Model.Warehouse>> GetWarehousesList()
        {
            try
            {
                HttpWebRequest myHttpWebRequest = XPlatCommon.PELDEVIOWebRequest("GET", //GET or POST
                        "WarehousePC",
                        "",//param1
                        "application/json",
                        CommonFunctions.GetCookies(),
                        CommonFunctions.AMSIURL(this));

                // Error status codes throw WebException into the catch below, which hides the busy
                // view and shows the message.
                HttpWebResponse httpRes = (HttpWebResponse)await myHttpWebRequest.GetResponseAsync();

                if (CommonFunctions.SessionIsNotValid(httpRes))
                {
                    var builder2 = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    builder2.DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                        return;
                    };

                    return null;
                }

                String strWebResp = new StreamReader(httpRes.GetResponseStream()).ReadToEnd();
                httpRes.Close();

                // Skipped when Warehouses is null; otherwise the list is emptied in place before
                // WarehouseService receives it together with the reply text.
                if (Warehouses != null && Warehouses.Count > 0) Warehouses.RemoveAll(i => true);

                WarehouseService myService = new WarehouseService();

                return myService.GetWarehousesList(strWebResp, Warehouses);
            }
            catch (Exception gwlex)
            {
                bool gotologin = false;

                if (llBusyView != null) { llBusyView.Visibility = ViewStates.Gone; }
                var builder = CommonFunctions.ShowMessage(CommonFunctions.GetErrorMessage(gwlex, ref gotologin), this, false);
                builder.DismissEvent += delegate
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                    return;
                };

                return null;
            }

        }        

        /// <summary>
        /// IONAPI transport: it clears sMessage, then requests "/WarehousePC", since the switch has
        /// only a default case.
        /// </summary>
        public async Task<List<Model.Warehouse>> GetWarehousesListIONAPI()
        {
            sMessage = "";
            try
            {
                string reqToken = null;

                switch (CalledFrom)
                {
                    default:
                        reqToken = "/WarehousePC";
                        break;
                }

                if (reqToken != null)
                {
                    String strWebResp = await XPlatCommon.GetAuthorizedData(reqToken);

                    // A null reply returns null with no message; any other reply goes to
                    // HandleResponseIONAPI.
                    if (strWebResp != null)
                    {
                        return HandleResponseIONAPI(strWebResp);                        
                    }
                    else
                    {
                        //no items in this list                                               
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                bool gotologin = false;
                if (llBusyView != null) { llBusyView.Visibility = ViewStates.Gone; }
                // Unlike the direct path, the error text is also kept in sMessage as well as
                // shown.
                sMessage = CommonFunctions.GetErrorMessage(ex, ref gotologin);
                var builder = CommonFunctions.ShowMessage(sMessage, this, false);
                builder.DismissEvent += delegate 
                { 
                    if (gotologin){ CommonFunctions.RedirectToLogin(this, ""); }
                    return; 
                };               

                return null;
            }
        }

        /// <summary>
        /// Turns an IONAPI reply into warehouses. The literal reply "unauthorized" shows "Invalid
        /// session." and redirects to login when the message is dismissed; any other text empties
        /// Warehouses in place and passes it, with the reply, to WarehouseService.
        /// </summary>
        private List<Model.Warehouse> HandleResponseIONAPI(string responsemessage)
        {
            try
            {
                if (responsemessage == "unauthorized")
                {
                    var builder2 = CommonFunctions.ShowMessage("Invalid session.", this, false);
                    builder2.DismissEvent += delegate
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                        return;
                    };

                    return null;
                }
                
                if (Warehouses != null && Warehouses.Count > 0)
                    Warehouses.RemoveAll(i => true);

                WarehouseService myService = new WarehouseService();

                return myService.GetWarehousesList(responsemessage, Warehouses);
            }
            catch (Exception gwlex)
            {
                bool gotologin = false;

                if (llBusyView != null) { llBusyView.Visibility = ViewStates.Gone; }
                // The error text goes into sMessage and is shown; gotologin, set by
                // GetErrorMessage, decides the login redirect on dismissal.
                sMessage = CommonFunctions.GetErrorMessage(gwlex, ref gotologin);
                var builder = CommonFunctions.ShowMessage(sMessage, this, false);
                builder.DismissEvent += delegate
                {
                    if (gotologin)
                    {
                        CommonFunctions.RedirectToLogin(this, "");
                    }
                    return;
                };

                return null;
            }
        }
    }

    /// <summary>
    /// Row adapter that also implements ISectionIndexer, which gives the ListView fast-scroll thumb
    /// letters to show and positions to jump to.
    /// </summary>
    public class WarehouseListAdapter : BaseAdapter<Model.Warehouse>, ISectionIndexer
    {
        Activity context;
        public List<Model.Warehouse> WarehouseList;

        /// <summary>
        /// Maps each first character of a WarehouseID to the position of the first row that starts
        /// with it.
        /// </summary>
        Dictionary<string, int> alphaIndex = new Dictionary<string, int>();
        public Java.Lang.Object[] sectionObjects;
        public string[] sections;


        public WarehouseListAdapter(Activity context, List<Model.Warehouse> allwarehouses)
        {
            this.context = context;
            this.WarehouseList = allwarehouses;

            // Walks the rows in list order, and ContainsKey keeps only the first row for each
            // character. The comparison is case-sensitive, so "a" and "A" form separate sections,
            // and each WarehouseID needs at least one character for Substring(0, 1). Example: IDs
            // "A1", "A2", "B1", "C5" give {A:0, B:2, C:3}.
            for (int i = 0; i < WarehouseList.Count; i++)
            {
                if (!alphaIndex.ContainsKey(WarehouseList[i].WarehouseID.Substring(0, 1)))
                {
                    alphaIndex.Add(WarehouseList[i].WarehouseID.Substring(0, 1), i);
                }
            }
            // Sections are copied in the dictionary's key enumeration order; GetSectionForPosition
            // expects section start positions to rise with the section index.
            sections = new string[alphaIndex.Keys.Count];
            alphaIndex.Keys.CopyTo(sections, 0);
            // Wrapped as Java strings because GetSections hands Java objects to the Android list
            // view.
            sectionObjects = new Java.Lang.Object[sections.Length];
            for (int i = 0; i < sections.Length; i++)
            {
                sectionObjects[i] = new Java.Lang.String(sections[i]);
            }
        }


        public override int Count
        {
            get { return this.WarehouseList.Count; }
        }

        /// <summary>
        /// The position doubles as the row id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Model.Warehouse this[int position]
        {
            get { return this.WarehouseList[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Model.Warehouse iItem = this.WarehouseList[position];

            View view = convertView;
            // A recycled row is reused only if it is a LinearLayout; otherwise WarehouseListrow is
            // inflated with attachToRoot false.
            if (view == null || !(view is LinearLayout))
                view = context.LayoutInflater.Inflate(Resource.Layout.WarehouseListrow, parent, false);

            TextView txtWHID = view.FindViewById<TextView>(Resource.Id.warehouseID);
            TextView txtWHDesc = view.FindViewById(Resource.Id.warehouseDesc) as TextView;

            // A count in progress adds a second line to the ID, e.g. "WH01\nIn Progress".
            txtWHID.SetText(iItem.WarehouseID + (iItem.IsPCInProgress ? "\nIn Progress" : ""), TextView.BufferType.Normal);
            txtWHDesc.SetText(iItem.WarehouseDesc, TextView.BufferType.Normal);

            return view;
        }


        /// <summary>
        /// Start row of a section: in the example above, section 1 ("B") gives row 2. An index
        /// outside sections throws IndexOutOfRangeException.
        /// </summary>
        public int GetPositionForSection(int sectionIndex)
        {
            return alphaIndex[sections[sectionIndex]];
        }

        /// <summary>
        /// Scans the sections until one starts after the position and returns the last one that did
        /// not. For position 2 in the example, section 0 starts at 0 and section 1 at 2, while
        /// section 2 starts at 3, which is past 2, so the result is 1 ("B"). A position before
        /// every section start gives 0.
        /// </summary>
        public int GetSectionForPosition(int position)
        {
            int prevSection = 0;
            for (int i = 0; i < sections.Length; i++)
            {
                if (GetPositionForSection(i) > position)
                {
                    break;
                }
                prevSection = i;
            }
            return prevSection;
        }

        /// <summary>
        /// Returns the array built in the constructor; index i here matches sections[i], which the
        /// two lookups use.
        /// </summary>
        public Java.Lang.Object[] GetSections()
        {
            return sectionObjects;
        }
    }

}
