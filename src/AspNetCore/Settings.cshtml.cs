/*
 * Declares a Razor page class for the /Views/Admin/Settings.cshtml view, typed to a
 * LordetixTechnologies.BloggerDotCore.Settings model, with SHA1 checksum attributes linking it to
 * that view and to /Views/_ViewImports.cshtml. It holds one field per tag helper type used for
 * rendering, along with tag helper execution state. A scope manager is created lazily on first
 * access and wired to the page's own writing-scope methods.
 */
namespace AspNetCore
{
    using System;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.TagHelpers;

    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("SHA1", "c4e5ea48ebca846c6cb87a111dfecf0bdf30bb6e", "/Views/Admin/Settings.cshtml")]
    [Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute("SHA1", "7319df71c0ab4d6c7d5516b7afeca41719527b60", "/Views/_ViewImports.cshtml")]
    public partial class Views_Admin_Settings : Microsoft.AspNetCore.Mvc.Razor.RazorPage<LordetixTechnologies.BloggerDotCore.Settings>
    {
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing store for __tagHelperScopeManager; it stays null until that property is first
        /// read.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager;
        /// <summary>
        /// One field per tag helper type, mixing the framework's
        /// Microsoft.AspNetCore.Mvc.TagHelpers helpers with types from HtmlTagHelper.
        /// </summary>
        private Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        private HtmlTagHelper.script __HtmlTagHelper_script;
        private HtmlTagHelper.div __HtmlTagHelper_div;
        private HtmlTagHelper.h4 __HtmlTagHelper_h4;
        private HtmlTagHelper.h6 __HtmlTagHelper_h6;
        private HtmlTagHelper.p __HtmlTagHelper_p;
        private HtmlTagHelper.Anchor __HtmlTagHelper_Anchor;
        private Microsoft.AspNetCore.Mvc.TagHelpers.InputTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_InputTagHelper;
        private Microsoft.AspNetCore.Mvc.TagHelpers.SelectTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_SelectTagHelper;
        private Microsoft.AspNetCore.Mvc.TagHelpers.OptionTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_OptionTagHelper;
        private Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private HtmlTagHelper.form __HtmlTagHelper_form;
        private HtmlTagHelper.Span __HtmlTagHelper_Span;

        /// <summary>
        /// Each page instance gets one scope manager, built on the first read and returned
        /// unchanged on every later read.
        /// </summary>
        private Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    // The page's StartTagHelperWritingScope and EndTagHelperWritingScope are
                    // passed as delegates, so the manager begins and ends the page's writing
                    // scopes.
                    __backed__tagHelperScopeManager = new Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
    }
}
