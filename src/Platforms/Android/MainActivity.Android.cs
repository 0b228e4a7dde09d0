using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using Microsoft.Extensions.DependencyInjection;
using TelviRia.Services;
using Android.Gms.Maps;
using Android.Runtime;

namespace TelviRia
{
}
