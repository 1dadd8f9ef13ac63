/*
 * Preference screen for the sign-in settings loaded from the SettingsView XML. OnResume copies
 * each stored value into its preference's summary and registers for changes, and OnPause
 * unregisters. While the screen is shown, OnSharedPreferenceChanged keeps each summary current.
 * The password summary is passed through its EditText's transformation, so it appears as that
 * field would display it rather than as raw text.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Dorveren.PropMgmt.QuickTask.AndroidUI
{
    [Activity(Label = "UserPreferences")]
    public class UserPreferences : PreferenceActivity, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.ActionBar.Hide();
            AddPreferencesFromResource(Resource.Xml.SettingsView);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Paired with the registration in OnResume, so changes are not delivered while the
            // screen is paused.
            CommonFunctions.GetSharedSettings(this).UnregisterOnSharedPreferenceChangeListener(this);
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            // PREF_USEMINGLE is a switch, and this check keeps it away from the EditTextPreference
            // cast below.
            if (key != "PREF_USEMINGLE")
            {
                var pref = (EditTextPreference)FindPreference(key);

                if (pref != null)
                {
                    if (pref.Key == "PREF_PASSWORD")
                    {
                        var edittext = pref.EditText;
                        // The summary shows the field's transformed text, not the stored value.
                        var stringvalue = edittext.TransformationMethod.GetTransformation(pref.Text, edittext).ToString();
                        pref.Summary = stringvalue;
                    }
                    else
                    {
                        pref.Summary = pref.Text;
                    }
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            var prefs = CommonFunctions.GetSharedSettings(this);
            prefs.RegisterOnSharedPreferenceChangeListener(this);

            // Missing keys fall back to an empty string, or to false for PREF_USEMINGLE.
            var presult = prefs.GetString("PREF_USERNAME", "");
            SetValue("PREF_USERNAME", presult);

            presult = prefs.GetString("PREF_PASSWORD", "");
            SetValue("PREF_PASSWORD", presult);

            presult = prefs.GetString("PREF_AMSIAPIURL", "");
            SetValue("PREF_AMSIAPIURL", presult);

            presult = prefs.GetString("PREF_PORTFOLIO", "");
            SetValue("PREF_PORTFOLIO", presult);

            presult = prefs.GetString("PREF_EMPLOYEEID", "");
            SetValue("PREF_EMPLOYEEID", presult);

            var usemingle = prefs.GetBoolean("PREF_USEMINGLE", false);
            SetBool("PREF_USEMINGLE", usemingle);
        }

        private void SetBool(string sparam, bool parametervalue)
        {
            var pref = FindPreference(sparam) as SwitchPreference;
            // The switch is disabled only when the launching intent's UseMingle extra is "n"; with
            // no extra it stays enabled.
            pref.Enabled = (this.Intent.GetStringExtra("UseMingle") ?? "") != "n";
            if (pref != null)
            {
                pref.Checked = parametervalue;
            }
            pref = null;
        }

        private void SetValue(string sparam, string parametervalue)
        {
            // Only keys that are EditTextPreference entries are updated; for any other key nothing
            // changes.
            var pref = FindPreference(sparam) as EditTextPreference;
            if (pref != null)
            {
                if (pref.Key == "PREF_PASSWORD")
                {
                    var edittext = pref.EditText;
                    var stringvalue = edittext.TransformationMethod.GetTransformation(parametervalue, edittext).ToString();
                    pref.Summary = stringvalue;
                }
                else
                {
                    pref.Summary = parametervalue;
                }
            }
            pref = null;
        }
    }
}
