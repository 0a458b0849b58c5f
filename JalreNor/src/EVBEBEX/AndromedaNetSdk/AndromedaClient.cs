/*
 * Wraps an HTTP API of sites, their parts, zones, customers and panic checks behind typed calls
 * that build relative paths and pass them to the base class's GetData, PostData and PutData.
 * SetUrl and SetToken change the shared address and token and return the client, so calls can be
 * chained. Calls taking an id treat a value that parses as an int as a site number: they fetch the
 * site with GetObject first and then reuse its Id. Any other string is sent as given.
 */
using System;
using System.Threading.Tasks;

namespace EVBEBEX.AndromedaNetSdk
{
	public class AndromedaClient : BaseRestClient
	{
		public const string url_objects = "api/Sites";
		public const string url_parts = "api/Parts";
		public const string url_zone = "api/Zones";
		public const string url_users = "api/Customers";
		public const string url_panic = "api/CheckPanic";

		public AndromedaClient(string url, string token) : base(url, token)
		{
		}

		public AndromedaClient SetUrl(string url)
		{
			this.BaseUrl = url.EndsWith("/") ? url : url + "/";
			return this;
		}

		public AndromedaClient SetToken(string value)
		{
			this.Token = value;
			return this;
		}

		public async Task<ApiResult> GetObjects(int? start_from = null)
		{
			// With start_from 50 the path is api/Sites?start_from=50; with null no query is added.
			var url = url_objects + (start_from.HasValue ? $"?start_from={start_from.Value}" : string.Empty);
			return await this.GetData<System.Collections.Generic.IEnumerable<Models.SecurityObject>>(url);
		}

		public async Task<ApiResult> GetObject(string number)
		{
			var url = $"{url_objects}/{number}";
			return await this.GetData<Models.SecurityObject>(url); 
		}

		public async Task<ApiResult> GetParts(string object_uid)
		{
			var url = $"{url_parts}/{object_uid}";
			return await this.GetData<System.Collections.Generic.IEnumerable<Models.PartObject>>(url);
		}            

		public async Task<ApiResult> GetZones(string object_uid)
		{
			var url = $"{url_zone}/{object_uid}";
			return await this.GetData<System.Collections.Generic.IEnumerable<Models.ZoneObject>>(url);
		}

		public async Task<ApiResult> GetUsers(string object_uid)
		{
			var url = $"{url_users}/{object_uid}";
			return await this.GetData<System.Collections.Generic.IEnumerable<Models.CustomerObject>>(url);
		}

		public async Task<ApiResult> CheckPanicStart(string id, int interval = 120, bool on_stop = true)
		{
			// A value such as "1024" parses as an int and goes through CheckPanicStartNumber; any
			// other string is posted unchanged as the number parameter.
			if (!int.TryParse(id, out var _))
			{
				// bool.ToString yields "True" or "False", lowered so the query carries true or
				// false.
				var url = $"{url_panic}?number={id}&interval={interval}&on_stop={on_stop.ToString().ToLower()}";
				return await this.PostData<Models.CheckPanicStartResult>(url);
			}

			return await CheckPanicStartNumber(id, interval, on_stop);
		}

		public async Task<ApiResult> CheckPanicStartNumber(string number, int interval = 120, bool on_stop = true)
		{
			var res = await this.GetObject(number);

			if (res.Type != ApiResult.ResultType.Success)
				return res;

			// A success of another result type is returned as is, and nothing is posted.
			var data = res as ApiResult<EVBEBEX.AndromedaNetSdk.Models.SecurityObject>;

			if (data == null)
				return res;

			// A success with an empty body found no site.
			if (data.Data == null)
				return ApiResult.ErrorResult(404, "Site not found");

			var url = $"{url_panic}?number={data.Data.Id}&interval={interval}&on_stop={on_stop.ToString().ToLower()}";
			return await this.PostData<Models.CheckPanicStartResult>(url);
		}

		public async Task<ApiResult> DisableObject(string id, int timeOut = 120)
		{
			if (!int.TryParse(id, out var _))
			{
				string url = $"{url_objects}/{id}";

				// Auto-enable is set timeOut seconds after local now; the default of 120 gives two
				// minutes.
				var data = new Models.ObjectDisableParam() {
					Disabled = true,
					AutoEnable = true,
					AutoEnableDate = DateTime.Now.AddSeconds(timeOut)
				};

				return await this.PutData<Models.SecurityObject, Models.ObjectDisableParam>(url, data);
			}

			return await DisableObjectNumber(id, timeOut);
		}

		public async Task<ApiResult> DisableObjectNumber(string number, int timeOut = 120)
		{
			var res = await this.GetObject(number);

			if (res.Type != ApiResult.ResultType.Success)
				return res;

			var obj = res as ApiResult<EVBEBEX.AndromedaNetSdk.Models.SecurityObject>;

			if (obj == null)
				return res;

			if (obj.Data == null)
				return ApiResult.ErrorResult(404, "Site not found");

			string url = $"{url_objects}/{obj.Data.Id}";

			var data = new Models.ObjectDisableParam() {
				Disabled = true,
				AutoEnable = true,
				AutoEnableDate = DateTime.Now.AddSeconds(timeOut)
			};

			return await this.PutData<Models.SecurityObject, Models.ObjectDisableParam>(url, data);
		}

		public async Task<bool> GetObjectDisableStatus(string objectNumber)
		{
			var res = await this.GetObject(objectNumber);

			if (res.Type != ApiResult.ResultType.Success)
				return false;                

			var data = res as ApiResult<EVBEBEX.AndromedaNetSdk.Models.SecurityObject>;

			if (data?.Data == null)
				return false;

			// False covers a failed request, a missing site and a null Disabled alike, so callers
			// cannot tell an error from an enabled site.
			return data.Data.Disabled ?? false;
		}
	}
}
