/*
 * Every class here is a flat set of string properties, with a few List fields, and each carries
 * AppKey; all but GetCompany also carry BaseDBName and DBName. ReceiveCode shows the pattern: fill
 * AppKey from Settings.AppKey and the database names from Settings.cash, serialize with
 * JsonConvert, and post the text as Content to the cached WebServiceUrl plus the method's path.
 * The classes carry no JSON attributes, so a property's name decides its key in the posted JSON,
 * and renaming one changes what the web method receives.
 */
using System.Collections.Generic;

namespace norroRex
{
    // The request bodies the app posts as the form field Content: one class for each web method.
    public class AddUpdateAsset
    {
        /// <summary>
        /// CachedImage is a string, while ImageCropper hands the asset form a byte array, so a
        /// cropped picture has to be turned into text before it can go here.
        /// </summary>
        public string RecordId { get; set; }
        public string CachedImage { get; set; }
        public string AssetName { get; set; }
        public string AssetNo { get; set; }
        public string SerialNo { get; set; }
        public string AssetValue { get; set; }
        public string Model { get; set; }
        public string CostCenter1 { get; set; }
        public string Location { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Operation is a free string here and in AddUpdateMaterial and AddUpdateWorkingHours; none
        /// of them checks it, so whatever the caller sets reaches the web method as is.
        /// </summary>
        public string Operation { get; set; }
        public string UserName { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class AddUpdateMaterial
    {
        /// <summary>
        /// Shares ItemNo, ItemName, Service, Type, RequestType, CostCenter4, CostCenter5, Quantity
        /// and ItemSpecification with RequestedItem by name. Quantity is text, so a count of 2 is
        /// sent as "2".
        /// </summary>
        public string DetailId { get; set; }
        public string TaskRecordId { get; set; }
        public string Operation { get; set; }
        public string Service { get; set; }
        public string Type { get; set; }
        public string ItemName { get; set; }
        public string ItemNo { get; set; }
        public string Location { get; set; }
        public string Quantity { get; set; }
        public string UserName { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public string ItemSpecification { get; set; }
        public string IsApprove { get; set; }
        public string RequestType { get; set; }
        public string CostCenter4 { get; set; }
        public string CostCenter5 { get; set; }
    }
    public class AddUpdateWorkingHours
    {
        /// <summary>
        /// Mirrors WorkingHoursItem's RecordId, TaskCode, Technician, TimeIn, TimeOut, WorkingHours
        /// and Status but has no Date; WorkingHours is sent as given and is not derived from the
        /// two times here.
        /// </summary>
        public string RecordId { get; set; }
        public string TaskCode { get; set; }
        public string Operation { get; set; }
        public string Technician { get; set; }
        public string UserName { get; set; }
        public string TimeIn { get; set; }
        public string TimeOut { get; set; }
        public string WorkingHours { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public string Status { get; set; }
    }
    public class ApproveWH
    {
        /// <summary>
        /// Carries a row's RecordId, the acting UserName and a Status besides the connection
        /// fields.
        /// </summary>
        public string RecordId { get; set; }
        public string UserName { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public string Status { get; set; }
    }
    public class CancelRequest
    {
        /// <summary>
        /// CancelRequest, DeleteAsset, DeleteMaterial and DeleteWorkingHours carry the same
        /// RecordId, AppKey, CompanyId and database names, and CancelRequest adds CustomerName. The
        /// body does not say which kind of record it targets, so the path it is posted to decides
        /// that.
        /// </summary>
        public string RecordId { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string CustomerName { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class DeleteAsset
    {
        public string RecordId { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class DeleteMaterial
    {
        public string RecordId { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class DeleteWorkingHours
    {
        public string RecordId { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class EditRequest
    {
        /// <summary>
        /// Mirrors SendRequest's property and unit fields and adds RecordId and JobNo, but has no
        /// CustomerNo, ContactNo or SelectedProblems. SelectedAssets goes out as a JSON array of
        /// Id, Name and Status objects.
        /// </summary>
        public string RecordId { get; set; }
        public string JobNo { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public string ProblemType { get; set; }
        public string PropertyName { get; set; }
        public string PropertyNo { get; set; }
        public string UnitNo { get; set; }
        public string RefNo { get; set; }
        public string AvailabilityNote { get; set; }
        /// <summary>
        /// AvailableFrom and AvailableTo are strings, so the caller picks the date or time format
        /// written here.
        /// </summary>
        public string AvailableFrom { get; set; }
        public string AvailableTo { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public List<SelectionItem> SelectedAssets { get; set; }
    }
    public class ExecuteQuery
    {
        public string AppKey { get; set; }
        public string Query { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetAppData
    {
        public string UserName { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetAppNotifications
    {
        /// <summary>
        /// GetAppNotifications and GetNotifications both filter by company, user and user type.
        /// This one carries a LastNotification string, and GetNotifications carries a CreatedOn
        /// string of the same type as Notification.CreatedOn, so a value read from a reply can be
        /// sent back unchanged.
        /// </summary>
        public string CompanyId { get; set; }
        public string UserType { get; set; }
        public string UserId { get; set; }
        public string LastNotification { get; set; }
        public string UserName { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetAsset
    {
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string AssetNo { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetAssets
    {
        /// <summary>
        /// GetAssets and GetTechnicians carry UserRole beside a user field; it is the same kind of
        /// text that User.UserRole holds.
        /// </summary>
        public string AppKey { get; set; }
        public string RecordId { get; set; }
        public string CompanyId { get; set; }
        public string UserName { get; set; }
        public string UserRole { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetCheckList
    {
        public string AppKey { get; set; }
        public string TaskRecordId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetCompany
    {
        /// <summary>
        /// The only body here without BaseDBName and DBName. Company in Models carries
        /// WebServiceUrl, DBName and BaseDBName, the same three values Cash keeps for building the
        /// other calls.
        /// </summary>
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
    }
    public class GetCustomerData
    {
        public string AppKey { get; set; }
        public string CustomerId { get; set; }
        public string CompanyId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetDashboard
    {
        public string CompanyId { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserType { get; set; }
        public string Technician { get; set; }
        public string ProblemType { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetDetailedRequest
    {
        /// <summary>
        /// Names the task by TaskRecordId, the key Notification and RequestOld1 also carry, so a
        /// value from either record fits here by name and type.
        /// </summary>
        public string AppKey { get; set; }
        public string UserType { get; set; }
        public string CompanyId { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public string TaskRecordId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetEmplyeesLocation
    {
        public string AppKey { get; set; }
        public string UserId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetLeaseReceipts
    {
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        /// <summary>
        /// UnitNo and LeaseNo are strings; CustomerUnit holds UnitNo under the same name.
        /// </summary>
        public string UnitNo { get; set; }
        public string LeaseNo { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetMaterialRequest
    {
        /// <summary>
        /// GetMaterialRequest, GetMoreDetails and GetCheckList name the task by TaskRecordId,
        /// whereas GetTaskDetails, RateEmployee and TaskReopen use TaskId, so the key differs by
        /// call.
        /// </summary>
        public string AppKey { get; set; }
        public string TaskRecordId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetMoreDetails
    {
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string TaskRecordId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetNotifications
    {
        public string AppKey { get; set; }
        public string CreatedOn { get; set; }
        public string UserId { get; set; }
        public string CompanyId { get; set; }
        public string UserType { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetRequests
    {
        /// <summary>
        /// Every filter is a string, dates and IsPPM included. The class has no defaults, so an
        /// unset filter is written as null unless the serializer's settings drop nulls.
        /// </summary>
        public string AppKey { get; set; }
        public string ModifiedOn { get; set; }
        public string CustomerNo { get; set; }
        public string CompanyId { get; set; }
        public string CustomerName { get; set; }
        public string UserType { get; set; }
        public string Status { get; set; }
        public string FromDate { get; set; }
        public string TaskCodeJobNo { get; set; }
        public string SelectedDate { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public string PropertyNo { get; set; }
        public string UnitNo { get; set; }
        public string IsPPM { get; set; }
        public string TaskCategory { get; set; }
    }
    public class GetTaskDetails
    {
        public string AppKey { get; set; }
        public string UserType { get; set; }
        public string CompanyId { get; set; }
        public string TaskId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetTechnicians
    {
        public string UserId { get; set; }
        public string UserRole { get; set; }
        public string CompanyId { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetUnReadNotifications
    {
        /// <summary>
        /// Has the same user fields as GetAppNotifications, without LastNotification.
        /// </summary>
        public string CompanyId { get; set; }
        public string UserType { get; set; }
        public string UserId { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class GetWorkingHours
    {
        /// <summary>
        /// Keyed by TaskCode, the field WorkingHoursItem and AddUpdateWorkingHours also carry, plus
        /// UserName and UserType.
        /// </summary>
        public string AppKey { get; set; }
        public string TaskCode { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public string UserName { get; set; }
        public string UserType { get; set; }
    }
    public class Login
    {
        /// <summary>
        /// CompanyId, UserName, Password and UserType share their names with fields of User in
        /// Models.
        /// </summary>
        public string CompanyId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserType { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class ModifyAccount
    {
        /// <summary>
        /// Repeats the User fields RecordId, UserName, ContactNo, Email, UserType, Password,
        /// CompanyId and UserId, so a User's values fit it by name.
        /// </summary>
        public string AppKey { get; set; }
        public string RecordId { get; set; }
        public string UserName { get; set; }
        public string ContactNo { get; set; }
        public string Email { get; set; }
        public string UserType { get; set; }
        public string Password { get; set; }
        public string CompanyId { get; set; }
        public string UserId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class RateEmployee
    {
        /// <summary>
        /// CustomerRating and CustomerReview are text under the same names TaskDetails holds.
        /// Signature is also a string, so whatever form a signature takes must be text here.
        /// </summary>
        public string CompanyId { get; set; }
        public string CustomerNo { get; set; }
        public string TaskId { get; set; }
        public string CustomerReview { get; set; }
        public string CustomerRating { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public string Signature { get; set; }
        public string UserType { get; set; }
        public string JobNo { get; set; }
        public string Status { get; set; }
    }
    public class SaveCheckList
    {
        /// <summary>
        /// Each CheckListItem is written with its Description, Yes, No, NotApplicable and Remarks
        /// strings.
        /// </summary>
        public string TaskRecordId { get; set; }
        public List<CheckListItem> CheckListItems { get; set; }
        public string AppKey { get; set; }
        public string UserName { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class Search
    {
        public string UserType { get; set; }
        public string CompanyId { get; set; }
        public string Text { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class SendCode
    {
        public string AppKey { get; set; }
        public string RecordId { get; set; }
        public string Text { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class SendContactUs
    {
        public string AppKey { get; set; }
        public string RecordId { get; set; }
        public string UserName { get; set; }
        public string ContactNo { get; set; }
        public string Email { get; set; }
        public string Message { get; set; }
        public string UserId { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public string UserType { get; set; }
    }
    public class SendRequest
    {
        /// <summary>
        /// SelectedProblems and SelectedAssets are both lists of SelectionItem, so each picked
        /// entry goes out with its Id, Name and Status.
        /// </summary>
        public string CustomerNo { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public string ProblemType { get; set; }
        public string PropertyName { get; set; }
        public string PropertyNo { get; set; }
        public string UnitNo { get; set; }
        public string RefNo { get; set; }
        public string ContactNo { get; set; }
        public string AvailabilityNote { get; set; }
        public string AvailableFrom { get; set; }
        public string AvailableTo { get; set; }
        public List<SelectionItem> SelectedProblems { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
        public List<SelectionItem> SelectedAssets { get; set; }
    }
    public class SendServiceRequest
    {
        /// <summary>
        /// Carries RequestType and ActivityType as text, and unlike SendRequest it has no problem
        /// or asset lists and no availability fields.
        /// </summary>
        public string CustomerNo { get; set; }
        public string AppKey { get; set; }
        public string CompanyId { get; set; }
        public string CustomerName { get; set; }
        public string Description { get; set; }
        public string RequestType { get; set; }
        public string ActivityType { get; set; }
        public string PropertyName { get; set; }
        public string PropertyNo { get; set; }
        public string UnitNo { get; set; }
        public string RefNo { get; set; }
        public string ContactNo { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class SendUpdateRequest
    {
        /// <summary>
        /// ImagePart, ImagePartIndex and IsLastPart are strings here and in UploadImagePart, so the
        /// caller writes the index and the last-part flag as text. The class itself splits and
        /// checks nothing.
        /// </summary>
        public string AppKey { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string ContactNo { get; set; }
        public string Email { get; set; }
        public string UserType { get; set; }
        public string Address { get; set; }
        public string Remarks { get; set; }
        public string ImagePart { get; set; }
        public string IsLastPart { get; set; }
        public string ImagePartIndex { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class TaskReopen
    {
        /// <summary>
        /// Carries TaskId, TaskCode and a Task string side by side, so the caller fills each
        /// separately.
        /// </summary>
        public string CompanyId { get; set; }
        public string CustomerNo { get; set; }
        public string TaskId { get; set; }
        public string CustomerReview { get; set; }
        public string Task { get; set; }
        public string TaskCode { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class UpdateLocation
    {
        /// <summary>
        /// X and Y are text, as in EmployeeLocation. Formatting a double under a culture that uses
        /// a comma would write "25,2" rather than "25.2".
        /// </summary>
        public string X { get; set; }
        public string Y { get; set; }
        public string AppKey { get; set; }
        public string FullName { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserType { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class UpdateRequest
    {
        public string CompanyId { get; set; }
        /// <summary>
        /// Has the type of Request.Technicians, so a request's list can be passed straight in, each
        /// entry with its Id, Name, Remarks and Status.
        /// </summary>
        public List<RequestTechnician> Technicians { get; set; }
        public string Status { get; set; }
        public string Remarks { get; set; }
        public string RecordId { get; set; }
        public string AssetName { get; set; }
        public string AssetNo { get; set; }
        public string CustomerNo { get; set; }
        public string UserName { get; set; }
        public string RequestNo { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class UploadImagePart
    {
        /// <summary>
        /// Ties each part to a task by JobNo and TaskRecordId and labels it with PicType and
        /// Status, all as text.
        /// </summary>
        public string CompanyId { get; set; }
        public string JobNo { get; set; }
        public string TaskRecordId { get; set; }
        public string ImagePartIndex { get; set; }
        public string IsLastPart { get; set; }
        public string ImagePart { get; set; }
        public string UserType { get; set; }
        public string UserName { get; set; }
        public string Status { get; set; }
        public string PicType { get; set; }
        public string AppKey { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    public class CheckCode
    {
        /// <summary>
        /// ReceiveCode fills every field: AppKey from Settings.AppKey, RecordId from its own
        /// property, Code from the entry text, and both database names from Settings.cash.
        /// </summary>
        public string AppKey { get; set; }
        public string RecordId { get; set; }
        public string Code { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
    // Posted to ResetPassword; the screen of that name holds the class name.
    public class ResetPasswordRequest
    {
        /// <summary>
        /// RecordId is the value ReceiveCode copies to the reset screen after a matching code.
        /// </summary>
        public string AppKey { get; set; }
        public string RecordId { get; set; }
        public string Password { get; set; }
        public string BaseDBName { get; set; }
        public string DBName { get; set; }
    }
}
