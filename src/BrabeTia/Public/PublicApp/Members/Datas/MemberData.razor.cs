/*
 * Renders and saves a member's own profile form: email and password (only for accounts whose
 * ExternalLoginType is 0), name, phones, gender, birthday, and a city, zone and postal-code
 * address picker. OnInitialized loads the current user, the gender options and the city list, then
 * the zones for the member's saved city; BuildRenderTree draws the form from those lists and from
 * the NumberInfo in data. The city and zone selects are not bound: ChangeCity and ChangeZone look
 * up the chosen rows and copy their names and postal code into data, reloading zones as needed.
 * FormSubmitted checks birthday and gender, writes the edited fields straight to the database,
 * hashes any new password through UserManager, then reloads data and shows a save message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using BrabeTia.Context;
using BrabeTia.Models.Core;
using BrabeTia.Models.ViewModel;
using BrabeTia.Shares;
using Z.EntityFramework.Plus;
using BrabeTia.Models.WebSites;
using Serilog;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Identity;
using System.Linq.Expressions;

namespace BrabeTia.Public.PublicApp.Members.Datas
{
    /// <summary>
    /// Relies on inherited members (_dbOptions, _context, _userService, _optionService,
    /// _toastService) for database access, the signed-in user, option lists and toasts.
    /// </summary>
    public class MemberData:PublicBase
    {
        /// <summary>
        /// Used only when a new password was typed, to find the Identity user, hash the password
        /// and save it.
        /// </summary>
        [Inject] private UserManager<UserInfo>? _userManager { get; set; }
        /// <summary>
        /// Bound to the whole EditForm; every input writes into this object, and FormSubmitted
        /// replaces it with a freshly loaded row after a save.
        /// </summary>
        [Parameter]
        public NumberInfo data { get; set; } = new NumberInfo();
        /// <summary>
        /// Read in OnInitialized and again after each save; its ExternalLoginType decides whether
        /// the email and password rows are drawn.
        /// </summary>
        private UserInfo nowUser { get; set; } = new UserInfo();
        //顯示地址
        public List<ViewSelectListItem> Address { get; set; }

        //變更密碼
        public string changePassword { get; set; } = "";

        //顯示性別
        public List<ViewSelectListItem> Gender { get; set; }

        //查詢區域
        protected List<City> cities { get; set; } = new List<City>();
        protected List<Zone> zones { get; set; } = new List<Zone>();

        protected string LastSubmitResult;
        protected int SelectedCityKey { get; set; }
        public string Message { get; set; } = "";
        /// <summary>
        /// Used directly as the type attribute of the password input, so switching it between
        /// "password" and "text" hides or shows the typed characters.
        /// </summary>
        protected string password = "password";

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers; Blazor diffs renders by these
        /// numbers, so each call site must keep its own constant number, while loop bodies reuse
        /// the same numbers for every item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddAttribute(1, "class", "member-default");
            builder.AddAttribute(2, "Model", data);
            // OnSubmit, not OnValidSubmit, is wired, so FormSubmitted runs on every submit and
            // does its own birthday and gender checks before saving.
            builder.AddAttribute(3, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, FormSubmitted));
            // The fragment receives the EditContext but draws its content through the inner
            // builder form, which is the one all fields below are added to.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(formContext => form =>
            {
                // Only when ExternalLoginType is 0 are the email and password rows rendered; for
                // any other value the form starts at the name field and the password can't be
                // changed here.
                if (nowUser.ExternalLoginType == 0)
                {
                    //帳號
                    form.OpenElement(5, "div");
                    form.AddAttribute(6, "class", "form-group");
                    form.AddMarkupContent(7, "<label for=\"singin-email-2\">註冊E-amil帳號 <span style=\"color: #b52727;\">*</span></label>\n            ");
                    form.OpenComponent<InputText>(8);
                    form.AddAttribute(9, "type", "email");
                    form.AddAttribute(10, "class", "form-control");
                    form.AddAttribute(11, "id", "register-mobile");
                    form.AddAttribute(12, "name", "Email");
                    // The email is shown disabled, so it is display only; FormSubmitted does not
                    // include Email in its update.
                    form.AddAttribute(13, "disabled", true);
                    form.AddAttribute(14, "required", true);
                    form.AddAttribute(15, "Value", data.Email);
                    form.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.Email = value));
                    form.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => data.Email));
                    form.CloseComponent();
                    form.CloseElement();

                    //密碼
                    form.OpenElement(18, "div");
                    form.AddAttribute(19, "class", "form-group");
                    form.AddMarkupContent(20, "<label for=\"singin-password\">修改密碼 <span style=\"color: #b52727; padding-right: 5px;\">*</span>請輸入至少8位數以上</label>\n            ");
                    form.OpenComponent<InputText>(21);
                    // Re-read on each render, so after ChangePasswordType flips the field, the
                    // next render changes the input between masked and plain text.
                    form.AddAttribute(22, "type", password);
                    form.AddAttribute(23, "class", "form-control");
                    // minlength is only an HTML attribute; FormSubmitted itself saves any
                    // non-empty value.
                    form.AddAttribute(24, "minlength", "8");
                    form.AddAttribute(25, "placeholder", "********");
                    form.AddAttribute(26, "id", "changePassword");
                    form.AddAttribute(27, "name", "changePassword");
                    // Typed text goes to changePassword, not to data; an empty string means no
                    // password change on save.
                    form.AddAttribute(28, "Value", changePassword);
                    form.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => changePassword = value));
                    form.AddAttribute(30, "ValueExpression", (Expression<Func<string>>)(() => changePassword));
                    form.CloseComponent();
                    form.AddMarkupContent(31, "\n            ");
                    form.OpenElement(32, "div");
                    form.AddAttribute(33, "class", "eyes-show");
                    form.OpenElement(34, "a");
                    // The eye link calls ChangePasswordType; as an EventCallback on this
                    // component, the handler is followed by a re-render, which applies the new
                    // type and icon.
                    form.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangePasswordType));
                    form.OpenElement(36, "div");
                    form.AddAttribute(37, "id", "open");
                    form.OpenElement(38, "i");
                    form.AddAttribute(39, "class", iconeye);
                    form.CloseElement();
                    form.CloseElement();
                    form.CloseElement();
                    form.CloseElement();
                    form.CloseElement();
                }

                //姓名
                form.OpenElement(40, "div");
                form.AddAttribute(41, "class", "form-group");
                form.AddMarkupContent(42, "<label for=\"register-gender\">姓名 <span style=\"color: #b52727;\">*</span></label>\n        ");
                form.OpenComponent<InputText>(43);
                form.AddAttribute(44, "class", "form-control");
                form.AddAttribute(45, "id", "Name");
                form.AddAttribute(46, "Value", data.Name);
                form.AddAttribute(47, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.Name = value));
                form.AddAttribute(48, "ValueExpression", (Expression<Func<string>>)(() => data.Name));
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(49, "\n\n    ");

                //電話
                form.OpenElement(50, "div");
                form.AddAttribute(51, "class", "row");
                form.OpenElement(52, "div");
                form.AddAttribute(53, "class", "col-lg-6");
                form.OpenElement(54, "div");
                form.AddAttribute(55, "class", "form-group");
                form.AddMarkupContent(56, "<label for=\"register-mobile\">手機 <span style=\"color: #b52727;\">*</span></label>\n                ");
                form.OpenComponent<InputText>(57);
                form.AddAttribute(58, "type", "tel");
                form.AddAttribute(59, "class", "form-control");
                form.AddAttribute(60, "id", "register-mobile");
                form.AddAttribute(61, "name", "Tel");
                form.AddAttribute(62, "Value", data.Tel);
                form.AddAttribute(63, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.Tel = value));
                form.AddAttribute(64, "ValueExpression", (Expression<Func<string>>)(() => data.Tel));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(65, "\n        ");
                form.OpenElement(66, "div");
                form.AddAttribute(67, "class", "col-lg-6");
                form.OpenElement(68, "div");
                form.AddAttribute(69, "class", "form-group");
                form.AddMarkupContent(70, "<label for=\"register-tel\">市話</label>\n                ");
                form.OpenComponent<InputText>(71);
                form.AddAttribute(72, "type", "tel");
                form.AddAttribute(73, "class", "form-control");
                form.AddAttribute(74, "id", "register-tel");
                form.AddAttribute(75, "name", "Tel2");
                form.AddAttribute(76, "Value", data.Tel2);
                form.AddAttribute(77, "ValueChanged", EventCallback.Factory.Create<string>(this, value => data.Tel2 = value));
                form.AddAttribute(78, "ValueExpression", (Expression<Func<string>>)(() => data.Tel2));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(79, "\n\n    ");

                //性別與生日
                form.OpenElement(80, "div");
                form.AddAttribute(81, "class", "row");
                form.OpenElement(82, "div");
                form.AddAttribute(83, "class", "col-lg-5");
                form.OpenElement(84, "div");
                form.AddAttribute(85, "class", "form-group");
                form.AddMarkupContent(86, "<label for=\"register-gender\">性別 <span style=\"color: #b52727;\">*</span></label>\n                <br>\n                ");
                // Gender is an int?, so the select can hold null before anything is chosen.
                form.OpenComponent<InputSelect<int?>>(87);
                form.AddAttribute(88, "class", "m-select");
                form.AddAttribute(89, "required", true);
                form.AddAttribute(90, "Value", data.Gender);
                form.AddAttribute(91, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => data.Gender = value));
                form.AddAttribute(92, "ValueExpression", (Expression<Func<int?>>)(() => data.Gender));
                form.AddAttribute(93, "ChildContent", (RenderFragment)(options =>
                {
                    // The placeholder option carries -99; FormSubmitted treats -99 the same as
                    // null and refuses to save with a message asking for a gender.
                    options.AddMarkupContent(94, "<option value=\"-99\">\"請選擇性別\"</option>");
                    foreach (var item in Gender)
                    {
                        options.OpenElement(95, "option");
                        options.AddAttribute(96, "value", item.Value);
                        options.AddContent(97, item.Text);
                        options.CloseElement();
                    }
                }));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(98, "\n        ");
                form.OpenElement(99, "div");
                form.AddAttribute(100, "class", "col-lg-5");
                form.OpenElement(101, "div");
                form.AddAttribute(102, "class", "form-group");
                form.AddMarkupContent(103, "<label for=\"register-birth\">生日 <span style=\"color: #b52727;\">*</span></label>\n                ");
                // Birth is a non-nullable DateTime, so an unset value is DateTime.MinValue (year
                // 1), which FormSubmitted rejects as earlier than 1912.
                form.OpenComponent<InputDate<DateTime>>(104);
                form.AddAttribute(105, "id", "Birth");
                form.AddAttribute(106, "Value", data.Birth);
                form.AddAttribute(107, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => data.Birth = value));
                form.AddAttribute(108, "ValueExpression", (Expression<Func<DateTime>>)(() => data.Birth));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(109, "\n        <div class=\"col-lg-2\"></div>");
                form.CloseElement();
                form.AddMarkupContent(110, "\n\n    \n    ");

                //地址
                form.OpenElement(111, "div");
                form.AddAttribute(112, "class", "form-group");
                form.AddMarkupContent(113, "<label for=\"register-address\">地址 <span style=\"color: #b52727;\">*</span></label>\n        ");
                form.OpenElement(114, "div");
                form.AddAttribute(115, "class", "adds");

                // A plain select rather than InputSelect: its value is a CityKey while data stores
                // the city name, so ChangeCity translates key to name.
                form.OpenElement(116, "select");
                form.AddAttribute(117, "name", "city");
                form.AddAttribute(118, "id", "user-location");
                form.AddAttribute(119, "class", "m-select");
                // Selecting any option, including the "0" placeholder, calls ChangeCity with the
                // option value as a string.
                form.AddAttribute(120, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeCity));
                form.OpenElement(121, "option");
                form.AddAttribute(122, "value", "0");
                form.AddMarkupContent(123, "請選擇縣市");
                form.CloseElement();
                foreach (var city in cities)
                {
                    // The stored city is a name, so the matching option is marked selected by
                    // comparing names; if no name matches, the browser shows the first option, the
                    // placeholder.
                    if (city.CityName == data.City)
                    {
                        form.OpenElement(124, "option");
                        form.AddAttribute(125, "selected");
                        form.AddAttribute(126, "value", city.CityKey);
                        form.AddContent(127, city.CityName);
                        form.CloseElement();
                    }
                    else
                    {
                        form.OpenElement(128, "option");
                        form.AddAttribute(129, "value", city.CityKey);
                        form.AddContent(130, city.CityName);
                        form.CloseElement();
                    }
                }
                form.CloseElement();
                form.AddMarkupContent(131, "\n            ");

                // Works like the city select but with ZoneKey values; its list comes from zones,
                // which ChangeCity and OnInitialized refill.
                form.OpenElement(132, "select");
                form.AddAttribute(133, "name", "zone");
                form.AddAttribute(134, "id", "zone");
                form.AddAttribute(135, "class", "m-select");
                form.AddAttribute(136, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangeZone));
                form.OpenElement(137, "option");
                form.AddAttribute(138, "value", "0");
                form.AddMarkupContent(139, "請選擇區域");
                form.CloseElement();
                foreach (var zone in zones)
                {
                    // Compared by name as for cities; ChangeCity clears data.Zone, so after a city
                    // change no zone starts selected.
                    if (zone.ZoneName == data.Zone)
                    {
                        form.OpenElement(140, "option");
                        form.AddAttribute(141, "selected");
                        form.AddAttribute(142, "value", zone.ZoneKey);
                        form.AddContent(143, zone.ZoneName);
                        form.CloseElement();
                    }
                    else
                    {
                        form.OpenElement(144, "option");
                        form.AddAttribute(145, "value", zone.ZoneKey);
                        form.AddContent(146, zone.ZoneName);
                        form.CloseElement();
                    }
                }
                form.CloseElement();
                form.AddMarkupContent(147, "\n            ");

                form.OpenElement(148, "input");
                form.AddAttribute(149, "type", "text");
                form.AddAttribute(150, "class", "form-control postal-code");
                form.AddAttribute(151, "id", "register-postal-code");
                form.AddAttribute(152, "name", "register-postal-code");
                form.AddAttribute(153, "placeholder", "郵遞區號");
                form.AddAttribute(154, "required");
                // Expanded two-way binding: the value is formatted from data.ZipCode, the onchange
                // binder writes the typed text back, and SetUpdatesAttributeName tells the
                // renderer the browser updates value itself. ChangeZone also overwrites this
                // field.
                form.AddAttribute(155, "value", BindConverter.FormatValue(data.ZipCode));
                form.AddAttribute(156, "onchange", EventCallback.Factory.CreateBinder(this, value => data.ZipCode = value, data.ZipCode));
                form.SetUpdatesAttributeName("value");
                form.CloseElement();
                form.AddMarkupContent(157, "\n            ");

                form.OpenElement(158, "input");
                form.AddAttribute(159, "type", "text");
                form.AddAttribute(160, "class", "form-control");
                form.AddAttribute(161, "id", "Adderss");
                form.AddAttribute(162, "name", "Adderss");
                form.AddAttribute(163, "required");
                // Bound the same way as the postal code, writing the street address into
                // data.Address on change.
                form.AddAttribute(164, "value", BindConverter.FormatValue(data.Address));
                form.AddAttribute(165, "onchange", EventCallback.Factory.CreateBinder(this, value => data.Address = value, data.Address));
                form.SetUpdatesAttributeName("value");
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();
                form.AddMarkupContent(166, "\n\n    \n    ");

                //儲存
                form.OpenElement(167, "div");
                form.AddAttribute(168, "class", "form-footer");
                // A static markup button with no click handler; pressing it submits the EditForm,
                // which calls FormSubmitted.
                form.AddMarkupContent(169, "<button class=\"btn general\" name=\"button\" value=\"onSubmitMember\" data-action='submit' data-callback='onSubmit'>\n            儲存\n        </button>\n        ");
                form.OpenElement(170, "span");
                form.AddAttribute(171, "style", "color:#999; margin-left: 10px");
                // Shows the text set by FormSubmitted: a validation prompt, or the success note; a
                // failed save leaves the previous text.
                form.AddContent(172, Message);
                form.CloseElement();
                form.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns early with a message when birthday or gender is missing, otherwise updates the
        /// NumberInfo row, optionally changes the password, then reloads the current user and data
        /// and re-renders.
        /// </summary>
        protected async Task FormSubmitted(EditContext editContext)
        {
            //檢查表單
            if (data.Birth.Year < 1912)
            {
                Message = "請選擇生日";
                return;
            }
            // Covers both a never-touched select (null) and the placeholder option (-99).
            if(data.Gender==null || data.Gender==-99)
            {
                Message = "請選擇性別";
                return;
            }

            // The result of Validate does not stop the save; only the two checks above can cancel
            // it.
            bool formIsValid = editContext.Validate();

            LastSubmitResult = formIsValid ? "" : "";
            

            // A new context made from the inherited options is used for the save and reload,
            // separate from the inherited _context used by the select handlers.
            using (var context = new BrabeTiaContext(_dbOptions))
            {
                try
                {

                   
                    // Z.EntityFramework.Plus batch Update sends one UPDATE statement for the rows
                    // matching NumberInfoKey without loading them; only the listed fields are
                    // written, so Email and the key columns are not changed.
                    context.NumberInfo.Where(e => e.NumberInfoKey == data.NumberInfoKey).Update(e => new NumberInfo()
                    {
                        Name = data.Name,
                        Address = data.Address,
                        Address2 = data.Address2,
                        Gender = data.Gender,
                        Birth = data.Birth,
                        Tel = data.Tel,
                        Tel2 = data.Tel2,
                        ZipCode = data.ZipCode,
                        City = data.City,
                        Zone = data.Zone
                    });

                  
                    // Any non-empty text counts as a new password; the Identity user is looked up
                    // by MemberId matching data.NumberInfoId, not by the key used for the update
                    // above.
                    if(changePassword != "")
                    {
                        //取得使用者
                        var user = _userManager.Users.FirstOrDefault(e => e.MemberId == data.NumberInfoId);
                        // The user is read through UserManager's own store, which may already track
                        // it. The new hash is made by Identity's own hasher and saved through
                        // UserManager.UpdateAsync, so it uses the same format that sign-in checks
                        // against.
                        var newPassword = _userManager.PasswordHasher.HashPassword(user, changePassword);
                        user.PasswordHash = newPassword;
                        await _userManager.UpdateAsync(user);
                    }
                    // The profile fields are already written by the batch update; this call only
                    // saves whatever the new context tracks.
                    context.SaveChanges();
                    // Re-reading the user lets the reload below use the current member's
                    // MemberKey.
                    nowUser = _userService.getCurrentUser();
                    // Replaces data with the saved row, so the form shows the stored values; if no
                    // row matches, FirstOrDefault leaves data null.
                    data = context.NumberInfo.Where(e => e.NumberInfoKey == nowUser.MemberKey).FirstOrDefault();
                    // Only reached when every step above succeeded; an exception skips it and the
                    // message keeps its previous text.
                    Message = "儲存成功 ✓";
                    StateHasChanged();

                }
                catch (Exception e)
                {
                    // Any failure in the update, the password change or the reload is logged with
                    // an empty message and not shown on the page.
                    Log.Error(e, "");
                }
            }
        }

        /// <summary>
        /// Runs before the first render, so Gender, cities and zones are filled before
        /// BuildRenderTree loops over them.
        /// </summary>
        protected override void OnInitialized()
        {
            //取得登入使用者
            base.OnInitialized();

            // Loaded here so the first render can decide whether to show the email and password
            // rows.
            nowUser = _userService.getCurrentUser();

            //取得地址
            Address = _optionService.GetCity();

            //取得性別
            Gender = _optionService.GetGender();

            //取得城市
            cities = _optionService.GetCities();
            // data.City holds a name, so the zone list for a saved address is found by looking
            // that name up in cities to get its key.
            if (!string.IsNullOrEmpty(data.City))
            {
                // A name not found in cities gives FirstOrDefault's default key, so it loads zones
                // for the same key as an empty city.
                var cityKey = cities.Where(e => e.CityName == data.City).Select(e => e.CityKey).FirstOrDefault();
                zones = _optionService.GetZonesByCity(cityKey);
            }

            else
            {
                // With no saved city, zones are loaded for key 0, the same value as the city
                // placeholder option.
                zones = _optionService.GetZonesByCity(0);
            }
        }


        /// <summary>
        /// The firstRender check makes the warning toast appear once per component instance, not
        /// after every re-render.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);
            if (firstRender)
            {
                // Asks the member to fill in and check their details correctly so later checkout
                // is not affected.
                _toastService.ShowWarning("請正確填寫與檢查您的會員資料，以免影響後續購物結帳之權益。");
            }
        }



        /// <summary>
        /// Parses the selected CityKey, copies the city's name into data and clears zone and postal
        /// code, then reloads zones for that key. For "0", no city row matches, so data is left as
        /// is and zones are loaded for key 0.
        /// </summary>
        protected async Task ChangeCity(ChangeEventArgs e)
        {
            // The option values are always CityKey numbers or "0", so the parse gets numeric text
            // from this select.
            int cityKey = int.Parse(e.Value.ToString());
            //取得縣市名
            var city = _context.City.Where(e => e.CityKey == cityKey).FirstOrDefault();
            // Clearing Zone and ZipCode here keeps a zone or postal code from the old city from
            // being saved with the new one.
            if(city != null)
            {
                data.City = city.CityName;
                data.Zone = "";
                data.ZipCode = "";
            }
           
            //載入區域

            await Task.Run(() => zones = _optionService.GetZonesByCity(cityKey));
            // Re-renders so the zone select shows the reloaded list with no zone selected.
            StateHasChanged();
        }

        /// <summary>
        /// Copies the chosen zone's name and postal code into data, so picking a zone also fills
        /// the postal-code box.
        /// </summary>
        protected async Task ChangeZone(ChangeEventArgs e)
        {
            await Task.Run(() =>
            {
                // Zone option values are ZoneKey numbers or "0"; "0" finds no row and leaves data
                // unchanged.
                int zoneKey = int.Parse(e.Value.ToString());
                var zone = _context.Zone.Where(e => e.ZoneKey == zoneKey).FirstOrDefault();
                if (zone != null)
                {
                    // Overwrites whatever was typed in the postal-code input with the zone's own
                    // code.
                    data.ZipCode = zone.Zip;
                    data.Zone = zone.ZoneName;
                }
               
            });
            // Re-renders so the postal-code input and the selected zone show the new values.
            StateHasChanged();
        }
        /// <summary>
        /// Toggled together with password so the eye icon matches the current input type:
        /// "icon-eye" while masked, "icon-close" while shown.
        /// </summary>
        protected string iconeye = "icon-eye";
        /// <summary>
        /// Flips between the two states; any password value other than "password" counts as shown
        /// and goes back to masked.
        /// </summary>
        protected void ChangePasswordType()
        {
            if(password == "password")
            {
                password = "text";
                iconeye = "icon-close";
            }
            else
            {
                password = "password";
                iconeye = "icon-eye";
            }
        }

    }
}
