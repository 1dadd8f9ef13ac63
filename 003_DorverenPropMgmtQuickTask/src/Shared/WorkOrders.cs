/*
 * Converts work-order JSON into app models and builds the payload for closing a task. The list
 * methods parse a response string into WO or Tasks objects. GetTaskDetails and GetWODetails read a
 * single already-parsed JsonValue, and GetWODetails fills a CurrWODetails the caller supplies.
 * GetTasksJSON serialises a Tasks object's GUIDs, close time and comments into a JSON string. No
 * state is kept between calls.
 */
using System;
using Android.Widget;
using Android.App;
using Android.Views;
using Android.OS;
using Android.Util;
using Android.Graphics;
using System.Collections.Generic;
using System.Json;
using Newtonsoft.Json;

using Dorveren.IPM.QuickTask.DataAccess;
using Dorveren.PropMgmt.QuickTask.Model;

namespace Dorveren.PropMgmt.QuickTask.Shared
{
  public class WorkOrders : IDisposable
  {
    public WorkOrders()
    {
    }

    /// <summary>
    /// Maps one task object onto a new Tasks. The close time is not read from the JSON but stamped
    /// with the current local time; for example, 14:05 gives a ClosedOnTime of "02:05 PM" and a
    /// ClosedOnDate in the current culture's short date form.
    /// </summary>
    public Tasks GetTaskDetails(JsonValue obj)
    {
      Tasks Task = new Tasks();

      Task.BillableYN = (String)obj["BillableYN"];
      Task.EmployeeFirst = (String)obj["EmployeeFirst"];
      Task.EmployeeId = (String)obj["EmployeeId"];
      Task.EmployeeLast = (String)obj["EmployeeLast"];
      Task.RegularHours = (float)obj["RegularHours"];
      Task.RegularRate = (float)obj["RegularRate"];
      Task.OvertimeHours = (float)obj["OvertimeHours"];
      Task.OvertimeRate = (float)obj["OvertimeRate"];
      Task.MaterialCost = (float)obj["MaterialCost"];
      Task.LaborCost = (float)obj["LaborCost"];
      Task.TimeEntryComment = (String)obj["TimeEntryComment"];
      Task.TaskTitle = (String)obj["TaskTitle"];
      Task.TaskDesc = (String)obj["TaskDesc"];
      Task.WOTitle = obj["WOTitle"];
      Task.ClosingComment = (String)obj["ClosingComment"];
      Task.ClosedOnDateTime = DateTime.Now;
      Task.ClosedOnDate = Task.ClosedOnDateTime.Date.ToShortDateString();
      Task.ClosedOnTime = Task.ClosedOnDateTime.ToString("hh:mm tt");
      // Header closing comments start empty, so GetTasksJSON sends an empty string for them unless
      // the caller sets them.
      Task.HeaderClosingComments = "";
      // The flag is optional in the response; when absent it keeps its default value.
      if (obj.ContainsKey("CurrentLastOpenTask"))
      {
        Task.CurrentLastOpenTask = (bool)obj["CurrentLastOpenTask"];
      }

      return Task;
    }

    public List<Tasks> GetWOTasks(String sResponseMessage)
    {
      System.Json.JsonValue workorder = System.Json.JsonValue.Parse(sResponseMessage);
      List<Tasks> WOTasks = new List<Tasks>();

      foreach (JsonValue item in workorder)
      {
        if (WOTasks != null)
        {
          WOTasks.Add(new Tasks()
          {
            WONumber = (object)item["WONumber"] + "",
            WOTitle = (String)item["WOTitle"],
            Priority = (String)item["Priority"],
            SubmittedOn = (String)item["SubmittedOn"],
            TaskTitle = (String)item["TaskTitle"],
            TaskDesc = (String)item["TaskDesc"],
            PropertyName = (String)item["PropertyName"],
            BldgId = (String)item["BldgId"],
            Location = (String)item["Location"],
            UnitId = (String)item["UnitId"],
            TaskCreated = (String)item["TaskCreated"],
            DetailGUID = (String)item["DetailGUID"],
            HeaderGUID = (String)item["HeaderGUID"],
            EmployeeGUID = (String)item["EmployeeGUID"],

          });
        }
      }

      return WOTasks;
    }

    /// <summary>
    /// Appends to and returns the caller's list; with a null list nothing is added and null comes
    /// back. Fields other than WONumber rely on JsonValue's implicit conversion to string.
    /// </summary>
    public List<WO> GetWorkOrdersList(String sResponseMessage, List<WO> WOs)
    {
      System.Json.JsonValue workorders = System.Json.JsonValue.Parse(sResponseMessage);
      foreach (JsonValue item in workorders)
      {
        if (WOs != null)
        {
          WOs.Add(new WO()
          {
            WONumber = item["WONumber"] + "",
            WOTitle = item["WOTitle"],
            Priority = item["Priority"],
            Status = item["Status"],
            SubmittedOn = item["SubmittedOn"],
            KeyGUID = item["KeyGUID"],
            CreateType = item["CreateType"],

          });
        }
      }
      return WOs;
    }

    /// <summary>
    /// Builds the closing payload by hand. The two comments are written as escaped JSON strings, so
    /// quotes or backslashes in them stay part of the text.
    /// </summary>
    public String GetTasksJSON(Tasks thisTask)
    {
      // The GUIDs and the close time are placed inside quotes as they are, without escaping; the
      // time uses DateTime.ToString() in the current culture's format.
      string sTask = "{\"DetailGUID\":\"" + thisTask.DetailGUID + "\",";
      sTask = sTask + "\"ClosedOnDateTime\":\"" + thisTask.ClosedOnDateTime.ToString() + "\",";
      sTask = sTask + "\"HeaderGUID\":\"" + thisTask.HeaderGUID + "\",";
      if (thisTask.HeaderClosingComments != null)
      {
        // The comment is cut to its first 255 characters before escaping, and JsonConvert.ToString
        // adds the surrounding quotes. A null comment becomes an empty string.
        sTask = sTask + "\"HeaderClosingComments\":" + JsonConvert.ToString(thisTask.HeaderClosingComments.Substring(0, thisTask.HeaderClosingComments.Length > 255 ? 255 : thisTask.HeaderClosingComments.Length)) + ",";
      }
      else
      {
        sTask = sTask + "\"HeaderClosingComments\":\"\",";
      }
      if (thisTask.ClosingComment != null)
      {
        sTask = sTask + "\"ClosingComment\":" + JsonConvert.ToString(thisTask.ClosingComment.Substring(0, thisTask.ClosingComment.Length > 255 ? 255 : thisTask.ClosingComment.Length));
      }
      else
      {
        sTask = sTask + "\"ClosingComment\":\"\"";
      }

      // Example result:
      // {"DetailGUID":"d1","ClosedOnDateTime":"...","HeaderGUID":"h1","HeaderClosingComments":"","ClosingComment":"Fixed
      // leak"}.
      sTask = sTask + "}";
      return sTask;
    }

    /// <summary>
    /// Fills the CurrWODetails passed in and returns that same object, so fields not written here
    /// keep their earlier values. PropertyId must already be set by the caller, because ResidentKey
    /// reads it.
    /// </summary>
    public CurrWODetails GetWODetails(CurrWODetails CurrentData, JsonValue obj)
    {
      CurrentData.WONumber = obj["WONumber"] + "";
      CurrentData.WOTitle = (String)obj["WOTitle"];
      CurrentData.ResiId = obj["ResiId"] + "";
      CurrentData.ResidentName = (String)obj["ResidentName"];
      CurrentData.WOComment = (String)obj["WOComment"];
      // Pets and Permission are true only for the exact string "Y"; "y", "N" or null give false.
      CurrentData.Pets = Convert.ToBoolean((String)obj["Pets"] == "Y" ? true : false);
      CurrentData.Permission = Convert.ToBoolean((String)obj["Permission"] == "Y" ? true : false);
      CurrentData.PriorityCode = (String)obj["Priority"];
      CurrentData.DetailGUID = (String)obj["DetailGUID"];
      CurrentData.PropertyName = (String)obj["PropertyName"];
      CurrentData.Location = (String)obj["Location"];
      // When a location GUID is sent, the Location text is copied to LocationDesc as well.
      if (obj.ContainsKey("LocationGUID"))
      {
        CurrentData.LocationDesc = (String)obj["Location"];
        CurrentData.LocationGUID = (String)obj["LocationGUID"];
      }
      CurrentData.BldgId = (String)obj["BldgId"];
      CurrentData.UnitId = (String)obj["UnitId"];
      // ResidentKey joins the property, building, unit and resident ids with pipes; for example,
      // P1, B2, 101 and 77 give "P1|B2|101|77".
      CurrentData.ResidentKey = CurrentData.PropertyId + "|";
      CurrentData.ResidentKey = CurrentData.ResidentKey + CurrentData.BldgId + "|";
      CurrentData.ResidentKey = CurrentData.ResidentKey + CurrentData.UnitId + "|";
      CurrentData.ResidentKey = CurrentData.ResidentKey + CurrentData.ResiId;
      // Codes other than L, M, H and E leave PriorityValue unchanged.
      switch (CurrentData.PriorityCode)
      {
        case "L":
          CurrentData.PriorityValue = "Low";
          break;
        case "M":
          CurrentData.PriorityValue = "Medium";
          break;
        case "H":
          CurrentData.PriorityValue = "High";
          break;
        case "E":
          CurrentData.PriorityValue = "Emergency";
          break;
      }

      CurrentData.TaskTitle = (String)obj["TaskTitle"];
      CurrentData.TaskDesc = (String)obj["TaskDesc"];
      CurrentData.TaskComment = (String)obj["TaskComment"];
      CurrentData.TypeKey = (String)obj["TypeGUID"];
      CurrentData.ItemKey = (String)obj["ItemGUID"];
      CurrentData.ProblemKey = (String)obj["ProblemGUID"];
      CurrentData.TypeValue = (String)obj["TypeValue"];
      CurrentData.ItemValue = (String)obj["ItemValue"];
      CurrentData.ProblemValue = (String)obj["ProblemValue"];
      // AssignedToKey is "GUID|type" and is set only when the type is non-null, otherwise keeping
      // its previous value. AssignedToValue is copied whenever the key exists.
      if (obj.ContainsKey("AssignedToType"))
      {
        if (obj["AssignedToType"] != null)
        {
          CurrentData.AssignedToKey = ((String)obj["AssignedToGUID"] + "" + "|" + ((String)obj["AssignedToType"]));
        }
        CurrentData.AssignedToValue = ((String)obj["AssignedToValue"]);
      }

      // A non-null AdditionalTasks array replaces any list already on CurrentData; a null one
      // leaves that list as it was.
      if (obj["AdditionalTasks"] != null)
      {
        CurrentData.AdditionalTasks = new List<WOAdditionalTask>();
        for (int tasks = 0; tasks < obj["AdditionalTasks"].Count; tasks++)
        {
          // Each extra task is flagged "edit" and carries its own DetailGUID as WOTaskKeyGUID.
          WOAdditionalTask addTask = new WOAdditionalTask()
          {
            TaskComment = (String)obj["AdditionalTasks"][tasks]["TaskComment"],
            TaskTitle = (String)obj["AdditionalTasks"][tasks]["TaskTitle"],
            TaskDesc = (String)obj["AdditionalTasks"][tasks]["TaskDesc"],
            TypeKey = (String)obj["AdditionalTasks"][tasks]["TypeGUID"],
            ItemKey = (String)obj["AdditionalTasks"][tasks]["ItemGUID"],
            ProblemKey = (String)obj["AdditionalTasks"][tasks]["ProblemGUID"],
            TypeValue = (String)obj["AdditionalTasks"][tasks]["TypeValue"],
            ItemValue = (String)obj["AdditionalTasks"][tasks]["ItemValue"],
            ProblemValue = (String)obj["AdditionalTasks"][tasks]["ProblemValue"],
            AddEdit = "edit",
            WOTaskKeyGUID = (String)obj["AdditionalTasks"][tasks]["DetailGUID"],
          };
          if (obj["AdditionalTasks"][tasks].ContainsKey("AssignedToType"))
          {
            // Unlike the main task, an additional task with a null assignee type gets an empty
            // AssignedToKey instead of keeping a value.
            addTask.AssignedToKey = obj["AdditionalTasks"][tasks]["AssignedToType"] != null ? ((String)obj["AdditionalTasks"][tasks]["AssignedToGUID"] + "" + "|" + ((String)obj["AdditionalTasks"][tasks]["AssignedToType"])) : "";
            addTask.AssignedToValue = ((String)obj["AdditionalTasks"][tasks]["AssignedToValue"]);
          }

          CurrentData.AdditionalTasks.Add(addTask);
          addTask = null;
        }

      }


      return CurrentData;
    }

    /// <summary>
    /// The class holds no resources, so disposing does nothing. Implementing IDisposable lets
    /// callers use it in a using block.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
