/*
 * Plain data holders with public get/set properties and no logic apart from Request.Clone. Nearly
 * every value is a string, including dates, money, counts, coordinates and flags, so a screen must
 * parse before comparing or computing. Cash.LoggedIn and Request.Order are the only scalar fields
 * of another type. Several records nest: CustomerData holds CustomerProperty, which holds
 * CustomerUnit, and DetailedRequest pairs TaskDetails with a Request.
 */
using System.Collections.Generic;

namespace norroRex
{
    // The records the web service replies with, as the screens read them.
    public class Company
    {
        /// <summary>
        /// Cash repeats WebServiceUrl, CompanyLogo, DBName and BaseDBName next to its
        /// SelectedCompany; ReceiveCode reads its web address and database names from
        /// Settings.cash, not from a Company record.
        /// </summary>
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string WebServiceUrl { get; set; }
        public string CompanyLogo { get; set; }
        public string DBName { get; set; }
        public string BaseDBName { get; set; }
    }

    public class User
    {
        /// <summary>
        /// Every field is a string, AllowRemoteModification and the numbered Exp fields included,
        /// so a flag arrives as text and has to be compared as text.
        /// </summary>
        public string RecordId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Password { get; set; }
        public string UserType { get; set; }
        public string UserRole { get; set; }
        public string CompanyId { get; set; }
        public string Email { get; set; }
        public string ContactNo { get; set; }
        public string ImagePath { get; set; }
        public string AllowRemoteModification { get; set; }
        public string Exp1 { get; set; }
        public string Exp2 { get; set; }
        public string Exp3 { get; set; }
        public string Exp4 { get; set; }
        public string Exp5 { get; set; }
        public string Exp7 { get; set; }
    }

    public class Cash
    {
        /// <summary>
        /// Holds LoggedIn, the signed-in user, the chosen company and the connection values read
        /// when building web calls, as ReceiveCode does with WebServiceUrl, BaseDBName and DBName.
        /// </summary>
        public bool LoggedIn { get; set; }
        public User user { get; set; }
        public Company SelectedCompany { get; set; }
        public string WebServiceUrl { get; set; }
        public string CompanyLogo { get; set; }
        public string DBName { get; set; }
        public string BaseDBName { get; set; }
    }

    public class Setting
    {
        /// <summary>
        /// Name and value pairs kept in an array; finding one setting means scanning SettingList
        /// for a matching Name, and nothing here prevents duplicate names.
        /// </summary>
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SettingData
    {
        public Setting[] SettingList { get; set; }
    }

    public class LookupItem
    {
        /// <summary>
        /// Description is the only field, so AppData's lookup lists carry the shown text and no
        /// separate key.
        /// </summary>
        public string Description { get; set; }
    }

    public class MaintenanceStatus
    {
        /// <summary>
        /// Index is text, so "10" sorts before "2" unless it is parsed first.
        /// </summary>
        public string Index { get; set; }
        public string Description { get; set; }
    }

    public class Problem
    {
        public string ProblemName { get; set; }
    }

    public class Item
    {
        public string ItemNo { get; set; }
        public string Description { get; set; }
        public string SalePrice { get; set; }
    }

    public class UnitAsset
    {
        public string RecordId { get; set; }
        public string UnitNo { get; set; }
        public string AssetNo { get; set; }
        public string AssetName { get; set; }
        public string AssetValue { get; set; }
    }

    public class AppData
    {
        /// <summary>
        /// The lookup lists are fixed-size arrays, while ItemList and AssetList are List&lt;T&gt;
        /// and can be added to or removed from in place.
        /// </summary>
        public MaintenanceStatus[] MaintenanceStatusList { get; set; }
        public Problem[] ProblemList { get; set; }
        public LookupItem[] RequestTypeList { get; set; }
        public LookupItem[] ActivityTypeList { get; set; }
        public LookupItem[] AssetLocationList { get; set; }
        public LookupItem[] CostCenter1List { get; set; }
        public LookupItem[] CostCenter4List { get; set; }
        public LookupItem[] CostCenter5List { get; set; }
        public LookupItem[] TaskCategoryList { get; set; }
        public List<Item> ItemList { get; set; }
        public List<UnitAsset> AssetList { get; set; }
    }

    public class CustomerUnit
    {
        public string UnitNo { get; set; }
        public string UnitStatus { get; set; }
        public string RefNo { get; set; }
        public string EncryptedRefNo { get; set; }
        public string CustomerName { get; set; }
        public string ContactNo { get; set; }
        /// <summary>
        /// LeaseDate, LeaseExpireDate, LeaseAmount and Vat are text; compare dates or add amounts
        /// only after parsing them.
        /// </summary>
        public string LeaseDate { get; set; }
        public string LeaseExpireDate { get; set; }
        public string LeaseAmount { get; set; }
        public string Vat { get; set; }
    }

    public class CustomerProperty
    {
        public string PropertyNo { get; set; }
        public string PropertyName { get; set; }
        public List<CustomerUnit> CustomerUnitList { get; set; }
    }

    public class CustomerData
    {
        public string CustomerName { get; set; }
        public List<CustomerProperty> CustomerPropertyList { get; set; }
    }

    public class Technicain
    {
        /// <summary>
        /// Carries an id, a name and a Department. RequestTechnician and SelectionItem share the
        /// Id, Name and Status shape, and RequestTechnician adds Remarks.
        /// </summary>
        public string TechnicainId { get; set; }
        public string TechnicainName { get; set; }
        public string Department { get; set; }
    }

    public class RequestTechnician
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Remarks { get; set; }
        public string Status { get; set; }
    }

    public class SelectionItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
    }

    public class RequestOld1
    {
        /// <summary>
        /// Request extends this class, so any code taking RequestOld1 also accepts a Request with
        /// all these task fields.
        /// </summary>
        public string TaskRecordId { get; set; }
        public string RequestNo { get; set; }
        public string TaskCode { get; set; }
        public string CustomerNo { get; set; }
        public string PropertyNo { get; set; }
        public string PropertyName { get; set; }
        public string UnitNo { get; set; }
        public string ProblemType { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string Remarks { get; set; }
        public string AssetNo { get; set; }
        public string AssetName { get; set; }
        public string Date { get; set; }
        public string AssignedDate { get; set; }
        public string CreatedOn { get; set; }
        public string AvailabilityNote { get; set; }
        public string AvailableFrom { get; set; }
        public string AvailabileTo { get; set; }
        /// <summary>
        /// Latitude and Longitude are strings and must be parsed before use as numbers.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    public class Request : RequestOld1
    {
        /// <summary>
        /// Order is the only int among these records; Technicians has the same type that
        /// UpdateRequest sends, and Assets holds full AssetDetails records.
        /// </summary>
        public string AssignedTo { get; set; }
        public string TechnicianStatus { get; set; }
        public int Order { get; set; }
        public List<RequestTechnician> Technicians { get; set; }
        public List<AssetDetails> Assets { get; set; }

        /// <summary>
        /// Hands this request to Settings.JsonClone and returns that result as a Request.
        /// </summary>
        public Request Clone()
        {
            return Settings.JsonClone(this);
        }
    }

    public class TaskImage
    {
        public string ImagePath { get; set; }
    }

    public class TaskDetails
    {
        /// <summary>
        /// IsPPM and CustomerRating are text; a rating such as "4" must be parsed before averaging.
        /// </summary>
        public string IsPPM { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string CustomerRating { get; set; }
        public string CustomerReview { get; set; }
        public string SupervisorRemarks { get; set; }
        public TaskImage[] TaskImageList { get; set; }
    }

    public class DetailedRequest
    {
        /// <summary>
        /// CurrentStatus is a string that sits beside the Request, not inside it, so it can differ
        /// from the Request's own Status.
        /// </summary>
        public TaskDetails TaskDetails { get; set; }
        public Request Request { get; set; }
        public string CurrentStatus { get; set; }
    }

    public class Asset
    {
        /// <summary>
        /// Asset is the short form; AssetDetails adds RecordId and descriptive fields, and
        /// UnitAsset ties an asset to a UnitNo.
        /// </summary>
        public string AssetNo { get; set; }
        public string AssetName { get; set; }
    }

    public class AssetDetails
    {
        public string RecordId { get; set; }
        public string AssetNo { get; set; }
        public string AssetName { get; set; }
        public string AssetValue { get; set; }
        public string SerialNo { get; set; }
        public string Model { get; set; }
        public string CostCenter1 { get; set; }
        public string Location { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Image is a string, unlike the byte array ImageCropper hands the asset form, so a picture
        /// is held here as text.
        /// </summary>
        public string Image { get; set; }
    }

    public class Notification
    {
        public string CreatedOn { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// TaskRecordId shares its name and type with RequestOld1.TaskRecordId.
        /// </summary>
        public string TaskRecordId { get; set; }
    }

    public class EmployeeLocation
    {
        public string FullName { get; set; }
        public string ModifiedOn { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
    }

    public class RequestedItem
    {
        public string DetailID { get; set; }
        public string ItemNo { get; set; }
        public string ItemName { get; set; }
        public string Service { get; set; }
        public string Type { get; set; }
        public string RequestType { get; set; }
        public string CostCenter4 { get; set; }
        public string CostCenter5 { get; set; }
        public string Quantity { get; set; }
        public string ItemSpecification { get; set; }
        public string ItemPrice { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// StatusColor is text beside Status; nothing here ties the two together.
        /// </summary>
        public string StatusColor { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public string ModifiedOn { get; set; }
    }

    public class WorkingHoursItem
    {
        public string RecordId { get; set; }
        public string TaskCode { get; set; }
        public string Technician { get; set; }
        /// <summary>
        /// Date, TimeIn, TimeOut and WorkingHours are separate strings; nothing here computes
        /// WorkingHours from the two times.
        /// </summary>
        public string Date { get; set; }
        public string TimeIn { get; set; }
        public string TimeOut { get; set; }
        public string WorkingHours { get; set; }
        public string Status { get; set; }
    }

    public class WorkingHoursResult
    {
        public List<WorkingHoursItem> WorkingHoursItems { get; set; }
    }

    public class CheckListItem
    {
        public string Description { get; set; }
        /// <summary>
        /// Yes, No and NotApplicable are three independent strings, so nothing here stops more than
        /// one being set for an item.
        /// </summary>
        public string Yes { get; set; }
        public string No { get; set; }
        public string NotApplicable { get; set; }
        public string Remarks { get; set; }
    }

    public class TaskSummary
    {
        /// <summary>
        /// Counts and the average rating arrive as text, such as "3" and "4.5", and need parsing
        /// before totals or charts.
        /// </summary>
        public string Pending { get; set; }
        public string InProcess { get; set; }
        public string Completed { get; set; }
        public string Canceled { get; set; }
        public string AverageRating { get; set; }
    }

    public class Dashboard
    {
        public TaskSummary[] TaskSummaryList { get; set; }
    }

    public class LeaseReceipt
    {
        /// <summary>
        /// Date, ChequeDate and PaidAmount are text; summing receipts or ordering them by date
        /// needs parsing first.
        /// </summary>
        public string LeaseReceiptNo { get; set; }
        public string Date { get; set; }
        public string PaymentType { get; set; }
        public string PaymentDescription { get; set; }
        public string ChequeNo { get; set; }
        public string ChequeDate { get; set; }
        public string ChequeStatus { get; set; }
        public string PaidAmount { get; set; }
    }

    public class AdditionalAmount
    {
        /// <summary>
        /// Amount, VAT and Total are separate strings; checking that Amount plus VAT equals Total
        /// needs parsing first.
        /// </summary>
        public string Description { get; set; }
        public string Amount { get; set; }
        public string VAT { get; set; }
        public string Total { get; set; }
    }

    public class LeaseAgreementDetails
    {
        public LeaseReceipt[] LeaseReceipts { get; set; }
        public AdditionalAmount[] AdditionalAmounts { get; set; }
    }
}
