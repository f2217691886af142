/*
 * Builds a WPF management app for an apartment building or site in which every screen is
 * code-built inside one window and all data lives in a single JSON file next to the executable.
 * LoadStore reads that file into _store once the window has loaded, while the license library and
 * _apiClient decide whether _licenseUnlocked opens the modules. Each navigation click goes through
 * ShowModule, which clears the shared _inputs and _activeGrid and rebuilds the view; action
 * handlers then read those two fields. Every change follows the same sequence: check the license,
 * snapshot the record as JSON, mutate it, Touch it, write an Audit entry, call SaveStore, and
 * rebuild the current view with ShowModule. Deletion is soft, through IsDeleted on SoftRecord, and
 * archived rows are listed in DeletedRecords so they can be restored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using IOPath = System.IO.Path;

namespace SellaRia;

public partial class MainWindow : Window
{
    /// <summary>
    /// Serves as the message box caption, as the key passed to the license check, and as the site
    /// name when the stored name is blank.
    /// </summary>
    private const string AppName = "SellaRia";
    /// <summary>
    /// Sent with every API call and shown on the license screen.
    /// </summary>
    private const string AppVersion = "2.6.1";
    /// <summary>
    /// Resolves to data/sellaria.json under the executable folder, and that one file holds the
    /// whole store.
    /// </summary>
    private readonly string _dataPath = IOPath.Combine(AppContext.BaseDirectory, "data", "sellaria.json");
    /// <summary>
    /// Used for both loading and saving the store. Case-insensitive names let a file whose keys
    /// differ only in case still load; Snapshot uses its own compact options instead.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };
    private readonly SellaRiaApiClient _apiClient = new();
    /// <summary>
    /// The whole in-memory database. LoadStore replaces it, and every action mutates it and then
    /// writes it back in full through SaveStore.
    /// </summary>
    private ApartmanStore _store = new();
    /// <summary>
    /// Read by SaveCurrentRecord, LoadSelectedRecord and SoftDeleteSelected to pick the collection
    /// and table name, so it must match the view on screen.
    /// </summary>
    private ModuleKey _currentModule = ModuleKey.Dashboard;
    /// <summary>
    /// The grid whose SelectedItem the action handlers act on. ShowModule resets it to null, and
    /// only views that assign it support selection-based actions.
    /// </summary>
    private DataGrid? _activeGrid;
    /// <summary>
    /// Maps a field key to its TextBox or ComboBox. AddInput and AddCombo fill it, and ShowModule
    /// clears it, so Value only sees the form currently on screen.
    /// </summary>
    private readonly Dictionary<string, Control> _inputs = new();
    private TextBlock? _moduleHint;
    /// <summary>
    /// The only gate for using the modules. SetLicenseState sets it, and ShowModule,
    /// EnsureLicensedForAction and RefreshSidebar read it.
    /// </summary>
    private bool _licenseUnlocked;
    /// <summary>
    /// Set when the data file existed but could not be loaded. The next SaveStore then copies it to
    /// a timestamped .bak before overwriting it and clears the flag.
    /// </summary>
    private bool _dataFileUnread;

    public MainWindow()
    {
        InitializeComponent();
        // Runs after the named controls exist. The store is loaded first so that the
        // RefreshSidebar call inside SetLicenseState computes the cash balance from real data, and
        // the local license result decides the first screen before the API answers.
        Loaded += (_, _) =>
        {
            LoadStore();
            TxtDeviceId.Text = "ID: " + global::MelrerexLicenseCore.MelrerexLicense.GetDeviceId();
            SetLicenseState(global::MelrerexLicenseCore.MelrerexLicense.HasUsableLicense(AppName), "Lisans kontrol ediliyor...");
            ShowModule(_licenseUnlocked ? ModuleKey.Dashboard : ModuleKey.License);
            // Started without awaiting so the window stays usable while the device registers with
            // the API; the result is applied later by SyncDeviceWithApiAsync.
            _ = SyncDeviceWithApiAsync();
        };
    }

    /// <summary>
    /// Registers the device with the API and then applies the answer to the status bar. It can only
    /// push the user back to the License screen and never opens other modules by itself.
    /// </summary>
    private async Task SyncDeviceWithApiAsync()
    {
        var result = await _apiClient.RegisterAndVerifyAsync(AppVersion);
        // The UI updates run through the Dispatcher so they execute on the UI thread that owns the
        // controls.
        await Dispatcher.InvokeAsync(() =>
        {
            TxtDeviceId.Text = "ID: " + result.DeviceId;
            SetLicenseStateFromApiResult(result);
            // An already unlocked session keeps its current view; only a locked one is forced onto
            // the License screen.
            if (!_licenseUnlocked)
            {
                ShowModule(ModuleKey.License);
            }
        });
    }

    /// <summary>
    /// Maps the clicked sidebar button to a module by reference comparison, and any unmatched
    /// sender, including BtnLicense, falls through to License.
    /// </summary>
    private void Nav_Click(object sender, RoutedEventArgs e)
    {
        var module = sender == BtnDashboard ? ModuleKey.Dashboard
            : sender == BtnBuilding ? ModuleKey.Building
            : sender == BtnApartments ? ModuleKey.Apartments
            : sender == BtnResidents ? ModuleKey.Residents
            : sender == BtnDues ? ModuleKey.Dues
            : sender == BtnDebts ? ModuleKey.Debts
            : sender == BtnIncomeExpense ? ModuleKey.IncomeExpense
            : sender == BtnCash ? ModuleKey.Cash
            : sender == BtnMaintenance ? ModuleKey.Maintenance
            : sender == BtnAnnouncements ? ModuleKey.Announcements
            : sender == BtnMeetings ? ModuleKey.Meetings
            : sender == BtnDocuments ? ModuleKey.Documents
            : sender == BtnReports ? ModuleKey.Reports
            : sender == BtnUsers ? ModuleKey.Users
            : sender == BtnAudit ? ModuleKey.Audit
            : sender == BtnDeveloper ? ModuleKey.Developer
            : ModuleKey.License;
        ShowModule(module);
    }

    /// <summary>
    /// Central view switch: it applies the license gate, marks the active sidebar button, and
    /// rebuilds the page content from scratch.
    /// </summary>
    private void ShowModule(ModuleKey module)
    {
        // While locked, any request other than License is redirected with a notice, so every
        // navigation path is gated here.
        if (!_licenseUnlocked && module != ModuleKey.License)
        {
            module = ModuleKey.License;
            MessageBox.Show("Programı kullanmak için lisans anahtarı girin veya 15 günlük denemeyi başlatın.", AppName);
        }
        _currentModule = module;
        // The Tag value "Active" marks the highlighted button, so all tags are cleared first to
        // leave exactly one active button.
        foreach (var button in new[] { BtnDashboard, BtnBuilding, BtnApartments, BtnResidents, BtnDues, BtnDebts, BtnIncomeExpense, BtnCash, BtnMaintenance, BtnAnnouncements, BtnMeetings, BtnDocuments, BtnReports, BtnUsers, BtnAudit, BtnLicense, BtnDeveloper })
        {
            button.Tag = null;
        }
        ButtonFor(module).Tag = "Active";
        TxtPageTitle.Text = TitleFor(module);
        TxtPageSubtitle.Text = SubtitleFor(module);
        // Clearing the inputs and the grid before building stops handlers from reading controls of
        // the previous view, because the builders register fresh ones.
        _inputs.Clear();
        _activeGrid = null;
        // Modules with plain record lists share BuildCrudView, which is driven by FieldsFor,
        // ActiveRecords and HintFor; the other modules have dedicated builders.
        ViewHost.Content = module switch
        {
            ModuleKey.Dashboard => BuildDashboardView(),
            ModuleKey.Building => BuildBuildingView(),
            ModuleKey.Apartments => BuildCrudView(module),
            ModuleKey.Residents => BuildCrudView(module),
            ModuleKey.Dues => BuildDuesView(),
            ModuleKey.Debts => BuildDebtsView(),
            ModuleKey.IncomeExpense => BuildCrudView(module),
            ModuleKey.Cash => BuildCrudView(module),
            ModuleKey.Maintenance => BuildCrudView(module),
            ModuleKey.Announcements => BuildCrudView(module),
            ModuleKey.Meetings => BuildCrudView(module),
            ModuleKey.Documents => BuildCrudView(module),
            ModuleKey.Reports => BuildReportsView(),
            ModuleKey.Users => BuildCrudView(module),
            ModuleKey.Audit => BuildAuditView(),
            ModuleKey.License => BuildLicenseView(),
            ModuleKey.Developer => BuildDeveloperView(),
            _ => BuildDashboardView()
        };
        // Re-applies enabled state and the cash figure, which the new view may have changed.
        RefreshSidebar();
    }

    /// <summary>
    /// Stores the unlock flag and writes the status text with a usage suffix. It picks one brush
    /// when unlocked, another when locked but the API is reachable, and a third when locked and
    /// offline.
    /// </summary>
    private void SetLicenseState(bool unlocked, string status, bool apiConnected = false)
    {
        _licenseUnlocked = unlocked;
        TxtApiStatus.Text = unlocked ? status + " | Kullanım açık" : status + " | Kullanım kilitli";
        TxtApiStatus.Foreground = unlocked ? Brush("#10B981") : Brush(apiConnected ? "#F59E0B" : "#EF4444");
        RefreshSidebar();
    }

    /// <summary>
    /// Unlocking depends only on the local license record and never on the API answer alone.
    /// </summary>
    private void SetLicenseStateFromApiResult(MelrerexApiPingResult result)
    {
        var hasLocalLicense = global::MelrerexLicenseCore.MelrerexLicense.HasUsableLicense(AppName);
        // When the API reports an active license but no local one exists, the status tells the
        // user that a local registration is still needed.
        var status = result.LicenseActive && !hasLocalLicense
            ? result.Status + " | Lokal kayıt gerekli"
            : result.Status;
        SetLicenseState(hasLocalLicense, status, result.Connected);
    }

    /// <summary>
    /// Guard used at the top of mutating handlers. When locked it redirects to License and returns
    /// false so the caller stops.
    /// </summary>
    private bool EnsureLicensedForAction()
    {
        if (_licenseUnlocked)
        {
            return true;
        }
        ShowModule(ModuleKey.License);
        MessageBox.Show("Bu işlem için lisans veya 15 günlük deneme kaydı gerekli.", AppName);
        return false;
    }

    /// <summary>
    /// Sidebar button for a module, used to set the Active tag, with BtnDashboard as the fallback.
    /// </summary>
    private Button ButtonFor(ModuleKey module) => module switch
    {
        ModuleKey.Dashboard => BtnDashboard,
        ModuleKey.Building => BtnBuilding,
        ModuleKey.Apartments => BtnApartments,
        ModuleKey.Residents => BtnResidents,
        ModuleKey.Dues => BtnDues,
        ModuleKey.Debts => BtnDebts,
        ModuleKey.IncomeExpense => BtnIncomeExpense,
        ModuleKey.Cash => BtnCash,
        ModuleKey.Maintenance => BtnMaintenance,
        ModuleKey.Announcements => BtnAnnouncements,
        ModuleKey.Meetings => BtnMeetings,
        ModuleKey.Documents => BtnDocuments,
        ModuleKey.Reports => BtnReports,
        ModuleKey.Users => BtnUsers,
        ModuleKey.Audit => BtnAudit,
        ModuleKey.License => BtnLicense,
        ModuleKey.Developer => BtnDeveloper,
        _ => BtnDashboard
    };

    /// <summary>
    /// Dashboard with two rows: a four-column grid of eight metric cards (so two rows of cards),
    /// and below it two text panels for reminders with totals and for recent audit entries.
    /// </summary>
    private UIElement BuildDashboardView()
    {
        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var cards = new UniformGrid { Columns = 4, Margin = new Thickness(0, 0, 0, 18) };
        // Uses the same MM.yyyy form as the default Period in the dues view; Period is matched as
        // an exact string, so dues entered in any other format are not counted for this month.
        var month = DateTime.Now.ToString("MM.yyyy");
        // Counts apartments that are not deleted and not marked Pasif.
        var activeUnits = _store.Apartments.Count(x => !x.IsDeleted && x.Status != "Pasif");
        var activeResidents = _store.Residents.Count(x => !x.IsDeleted && x.Status == "Aktif");
        var monthlyPaid = _store.Payments.Where(x => !x.IsDeleted && x.Period == month).Sum(x => x.Amount);
        // Unpaid remainder of this month's dues; fully paid dues are excluded by status.
        var monthlyPending = _store.Dues.Where(x => !x.IsDeleted && x.Period == month && x.Status != "Odendi").Sum(x => x.RemainingAmount);
        // A due counts as overdue when its DueDate parses and lies before today and it is not
        // paid; an unparseable date is never overdue.
        var overdue = _store.Dues.Where(x => !x.IsDeleted && x.Status != "Odendi" && DateTime.TryParse(x.DueDate, out var d) && d.Date < DateTime.Today).Sum(x => x.RemainingAmount);
        // Computed once and reused by the card, its accent choice, and the net line below.
        var cashBalance = CashBalance();
        cards.Children.Add(MetricCard("Toplam Daire", activeUnits.ToString()));
        cards.Children.Add(MetricCard("Toplam Sakin", activeResidents.ToString()));
        cards.Children.Add(MetricCard("Bu Ay Tahsilat", Money(monthlyPaid)));
        cards.Children.Add(MetricCard("Bu Ay Bekleyen", Money(monthlyPending)));
        cards.Children.Add(MetricCard("Gecikmiş Borç", Money(overdue), "#EF4444"));
        // The accent switches on the sign, so a zero balance shows the positive accent.
        cards.Children.Add(MetricCard("Kasa Durumu", Money(cashBalance), cashBalance >= 0 ? "#10B981" : "#EF4444"));
        cards.Children.Add(MetricCard("Açık Bakım", _store.Maintenance.Count(x => !x.IsDeleted && x.Status != "Tamamlandi").ToString()));
        cards.Children.Add(MetricCard("Belgeler", _store.Documents.Count(x => !x.IsDeleted).ToString()));
        root.Children.Add(cards);

        var details = new Grid();
        details.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
        details.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Consolas text panel; DebtorSummary pads its columns to line up in this monospace font.
        var left = ReadOnlyText(
            "Yaklaşan Hatırlatmalar\n" + Line() + "\n" + UpcomingText() + "\n\n"
            + "Gelir - Gider Özeti\n" + Line() + "\n"
            + "Toplam Gelir : " + Money(_store.CashMovements.Where(x => !x.IsDeleted && x.Type == "Gelir").Sum(x => x.Amount)) + "\n"
            + "Toplam Gider : " + Money(_store.CashMovements.Where(x => !x.IsDeleted && x.Type == "Gider").Sum(x => x.Amount)) + "\n"
            + "Net Kasa    : " + Money(cashBalance) + "\n\n"
            + "Borçlu Daireler\n" + Line() + "\n" + DebtorSummary());
        details.Children.Add(Card(left));
        var right = Card(ReadOnlyText("Son Yapılan İşlemler\n" + Line() + "\n" + RecentAuditText()));
        Grid.SetColumn(right, 1);
        details.Children.Add(right);
        Grid.SetRow(details, 1);
        root.Children.Add(details);
        return root;
    }

    /// <summary>
    /// Edits the single SiteSettings record; the Kaydet button hands the form to SaveBuilding.
    /// </summary>
    private UIElement BuildBuildingView()
    {
        var root = ModuleShell();
        var form = new WrapPanel();
        // Each AddInput key must match a key that SaveBuilding reads with Value.
        AddInput(form, "SiteName", "Apartman / site adı", 260, _store.Settings.SiteName);
        AddInput(form, "Address", "Adres", 320, _store.Settings.Address);
        AddInput(form, "BlockCount", "Blok sayısı", 110, _store.Settings.BlockCount.ToString());
        AddInput(form, "FloorCount", "Kat sayısı", 110, _store.Settings.FloorCount.ToString());
        AddInput(form, "ApartmentCount", "Daire sayısı", 120, _store.Settings.ApartmentCount.ToString());
        AddInput(form, "ManagerName", "Yönetici", 180, _store.Settings.ManagerName);
        AddInput(form, "ManagerPhone", "Yönetici telefon", 150, _store.Settings.ManagerPhone);
        AddInput(form, "TaxInfo", "Vergi bilgisi", 180, _store.Settings.TaxInfo);
        AddInput(form, "BankInfo", "Banka", 160, _store.Settings.BankInfo);
        AddInput(form, "Iban", "IBAN", 260, _store.Settings.Iban);
        AddInput(form, "LogoPath", "Logo yolu", 260, _store.Settings.LogoPath);
        AddInput(form, "AuthorizedPerson", "Yetkili kişi", 180, _store.Settings.AuthorizedPerson);
        form.Children.Add(Action("Kaydet", (_, _) => SaveBuilding()));
        root.Children.Add(Card(form));
        var info = ReadOnlyText("Apartman bilgileri düzenlenebilir ana kayıt olarak tutulur.\nYanlış girilen tüm alanlar tekrar kaydedilerek güncellenebilir.\n\nVeri dosyası: " + _dataPath + "\nSon kayıt: " + _store.Settings.UpdatedAt);
        Grid.SetRow(info, 1);
        root.Children.Add(Card(info, 1));
        return root;
    }

    /// <summary>
    /// Generic editor: FieldsFor defines the form, ActiveRecords fills the grid, and the buttons
    /// act on _currentModule and the grid selection.
    /// </summary>
    private UIElement BuildCrudView(ModuleKey module)
    {
        var root = ModuleShell();
        var form = new WrapPanel();
        // A field with options becomes a ComboBox that defaults to its first option, and any other
        // field becomes a TextBox.
        foreach (var field in FieldsFor(module))
        {
            if (field.Options.Length > 0)
                AddCombo(form, field.Key, field.Label, field.Width, field.Options);
            else
                AddInput(form, field.Key, field.Label, field.Width);
        }
        // Ekle / Güncelle updates when the Id field names an existing record and creates one
        // otherwise. Formu Doldur copies the selected row into the form, so editing means
        // selecting, filling, changing and saving.
        form.Children.Add(Action("Ekle / Güncelle", SaveCurrentRecord));
        form.Children.Add(Action("Formu Doldur", LoadSelectedRecord));
        form.Children.Add(Action("Pasifleştir", (_, _) => SoftDeleteSelected(false)));
        form.Children.Add(Action("Sil / Arşivle", (_, _) => SoftDeleteSelected(true), "#EF4444"));
        // Only the Maintenance and Cash views get their extra buttons, which assume the grid holds
        // MaintenanceRequest or CashMovement rows.
        if (module == ModuleKey.Maintenance) form.Children.Add(Action("Tamamlandı", CompleteMaintenance));
        if (module == ModuleKey.Cash) form.Children.Add(Action("Geri Al", ReverseCash));
        root.Children.Add(Card(form));

        // The hint sits above the grid inside the second card, in a nested two-row grid.
        _moduleHint = new TextBlock { Text = HintFor(module), Foreground = Brush("#94A3B8"), Margin = new Thickness(0, 8, 0, 10), TextWrapping = TextWrapping.Wrap };
        Grid.SetRow(_moduleHint, 0);
        var host = new Grid();
        host.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        host.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        host.Children.Add(_moduleHint);
        // Assigned to _activeGrid so the action buttons read this grid's selection.
        _activeGrid = DataGridFor(ActiveRecords(module));
        Grid.SetRow(_activeGrid, 1);
        host.Children.Add(_activeGrid);
        Grid.SetRow(host, 1);
        root.Children.Add(Card(host, 1));
        return root;
    }

    /// <summary>
    /// Dues screen: one form serves bulk creation, single creation and payments, and the grid shows
    /// non-deleted dues newest first.
    /// </summary>
    private UIElement BuildDuesView()
    {
        var root = ModuleShell();
        var form = new WrapPanel();
        // The default period is the current month in MM.yyyy, the same format the dashboard
        // compares against.
        AddInput(form, "Period", "Ay / yıl (MM.yyyy)", 150, DateTime.Now.ToString("MM.yyyy"));
        AddInput(form, "ApartmentId", "Daire ID", 90);
        AddInput(form, "Amount", "Tutar", 110);
        // The default due date is ten days from today in yyyy-MM-dd, which DefaultDate re-parses.
        AddInput(form, "DueDate", "Son ödeme tarihi", 150, DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"));
        AddInput(form, "Description", "Açıklama", 220);
        AddInput(form, "PaymentAmount", "Ödeme tutarı", 120);
        AddInput(form, "PaymentMethod", "Ödeme yöntemi", 140, "Nakit");
        form.Children.Add(Action("Toplu Aidat Oluştur", CreateMonthlyDues));
        form.Children.Add(Action("Tek Aidat Kaydet", SaveSingleDue));
        form.Children.Add(Action("Ödeme Al", TakePayment));
        form.Children.Add(Action("Makbuz TXT", ExportReceipt));
        form.Children.Add(Action("Sil / Logla", (_, _) => SoftDeleteSelected(true), "#EF4444"));
        root.Children.Add(Card(form));

        // Ordering by descending Id lists the newest dues first, and TakePayment and ExportReceipt
        // require the selected row to be a DueRecord.
        _activeGrid = DataGridFor(_store.Dues.Where(x => !x.IsDeleted).OrderByDescending(x => x.Id).ToList());
        Grid.SetRow(_activeGrid, 1);
        root.Children.Add(Card(_activeGrid, 1));
        return root;
    }

    /// <summary>
    /// Debt overview: the grid shows DebtRows results, and Filtrele re-runs them with the Search
    /// text.
    /// </summary>
    private UIElement BuildDebtsView()
    {
        var root = ModuleShell();
        var form = new WrapPanel();
        AddInput(form, "Search", "Daire / kişi / telefon ara", 260);
        form.Children.Add(Action("Filtrele", (_, _) => RefreshDebtGrid()));
        form.Children.Add(Action("Excel CSV", ExportDebtsCsv));
        form.Children.Add(Action("PDF/TXT Döküm", ExportDebtStatement));
        root.Children.Add(Card(form));
        // Starts unfiltered; an empty search keeps every row.
        _activeGrid = DataGridFor(DebtRows(""));
        Grid.SetRow(_activeGrid, 1);
        root.Children.Add(Card(_activeGrid, 1));
        return root;
    }

    /// <summary>
    /// Each button writes the ReportPreview text to a file, and the key only shapes the suggested
    /// file name.
    /// </summary>
    private UIElement BuildReportsView()
    {
        var root = ModuleShell();
        var form = new WrapPanel();
        form.Children.Add(Action("Aidat Raporu", (_, _) => ExportReport("aidat")));
        form.Children.Add(Action("Borçlu Daireler", (_, _) => ExportReport("borc")));
        form.Children.Add(Action("Gelir-Gider", (_, _) => ExportReport("gelir_gider")));
        form.Children.Add(Action("Kasa", (_, _) => ExportReport("kasa")));
        form.Children.Add(Action("Yıllık Hesap", (_, _) => ExportReport("yillik")));
        root.Children.Add(Card(form));
        var preview = ReadOnlyText(ReportPreview());
        Grid.SetRow(preview, 1);
        root.Children.Add(Card(preview, 1));
        return root;
    }

    /// <summary>
    /// Two tabs of audit data; only the deleted-records grid becomes _activeGrid, so RestoreDeleted
    /// works on its selection.
    /// </summary>
    private UIElement BuildAuditView()
    {
        var root = ModuleShell();
        var form = new WrapPanel();
        form.Children.Add(Action("Seçili Silineni Geri Yükle", RestoreDeleted));
        form.Children.Add(Action("Log CSV", ExportAuditCsv));
        root.Children.Add(Card(form));
        var tabs = new TabControl { Background = Brush("#0B1120") };
        // Newest deletions are listed first, and the rows are DeletedRecord entries rather than
        // the records themselves.
        _activeGrid = DataGridFor(_store.DeletedRecords.OrderByDescending(x => x.Id).ToList());
        tabs.Items.Add(new TabItem { Header = "Silinen Kayıtlar", Content = _activeGrid });
        // The audit log grid is not tracked in any field, so no action uses its selection.
        tabs.Items.Add(new TabItem { Header = "Audit Log", Content = DataGridFor(_store.AuditLogs.OrderByDescending(x => x.Id).ToList()) });
        Grid.SetRow(tabs, 1);
        root.Children.Add(Card(tabs, 1));
        return root;
    }

    /// <summary>
    /// Static information page made of a header, several label/value cards and a footer, all with
    /// fixed text and no data from the store.
    /// </summary>
    private UIElement BuildDeveloperView()
    {
        var root = ModuleShell();
        var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var panel = new StackPanel { MaxWidth = 640, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(20) };
        scroll.Content = panel;

        // Header
        var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 24) };
        var circle = new Ellipse { Width = 56, Height = 56, Fill = Brush("#10B981"), Margin = new Thickness(0, 0, 16, 0) };
        header.Children.Add(circle);
        var textStack = new StackPanel();
        textStack.Children.Add(new TextBlock { Text = "Melrerex Suite", FontSize = 26, FontWeight = FontWeights.Black, Foreground = Brushes.White });
        textStack.Children.Add(new TextBlock { Text = "C# WPF Masaüstü Uygulama", Foreground = Brush("#94A3B8"), Margin = new Thickness(0, 4, 0, 0) });
        header.Children.Add(textStack);
        panel.Children.Add(header);

        // Info rows
        AddDevInfoCard(panel, "GELİŞTİRİCİ", "Deniz Arslan");
        AddDevInfoCard(panel, "E-POSTA", "deniz.arslan@suite.example");
        AddDevInfoCard(panel, "TELEFON", "0500 000 00 00");
        AddDevInfoCard(panel, "WEB SİTESİ", "www.suite.example");

        // Copyright footer
        var footer = new Border { Background = Brush("#111827"), BorderBrush = Brush("#1E293B"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), Padding = new Thickness(22, 18, 22, 18), Margin = new Thickness(0, 24, 0, 0) };
        var footerText = new StackPanel();
        footerText.Children.Add(new TextBlock { Text = "© 2026 Melrerex Suite - Tüm Hakları Saklıdır. Melrerex Suite tarafından geliştirilmiştir.", Foreground = Brushes.White, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });
        footerText.Children.Add(new TextBlock { Text = "www.suite.example", Foreground = Brush("#10B981"), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 10) });
        footerText.Children.Add(new TextBlock { Text = "C#, Python, C++ ve özel yazılım projeleri geliştirmek için bizimle iletişime geçebilirsiniz.", Foreground = Brush("#94A3B8"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });
        footerText.Children.Add(new TextBlock { Text = "İletişim: deniz.arslan@suite.example", Foreground = Brush("#94A3B8") });
        footerText.Children.Add(new TextBlock { Text = "0500 000 00 00", Foreground = Brush("#94A3B8") });
        footer.Child = footerText;
        panel.Children.Add(footer);

        root.Children.Add(Card(scroll));
        return root;
    }

    /// <summary>
    /// Adds one card showing a small label above a larger value to the given panel.
    /// </summary>
    private void AddDevInfoCard(StackPanel parent, string label, string value)
    {
        var card = new Border { Background = Brush("#111827"), BorderBrush = Brush("#1E293B"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(18, 12, 18, 12), Margin = new Thickness(0, 0, 0, 8) };
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock { Text = label, Foreground = Brush("#64748B"), FontSize = 10, FontWeight = FontWeights.Black, Margin = new Thickness(0, 0, 0, 4) });
        stack.Children.Add(new TextBlock { Text = value, Foreground = Brushes.White, FontSize = 15, FontWeight = FontWeights.Bold });
        card.Child = stack;
        parent.Children.Add(card);
    }

    /// <summary>
    /// License screen: form fields for a trial or key activation, plus a text panel describing the
    /// current state.
    /// </summary>
    private UIElement BuildLicenseView()
    {
        var root = ModuleShell();
        var form = new WrapPanel();
        AddInput(form, "LicenseFullName", "Ad soyad", 210);
        AddInput(form, "LicenseEmail", "E-posta", 220);
        AddInput(form, "LicensePhone", "Telefon", 150);
        AddInput(form, "LicenseKey", "Lisans anahtarı", 220);
        form.Children.Add(Action("15 Gün Deneme Başlat", StartTrialFromLicenseView));
        form.Children.Add(Action("Lisans Anahtarı Aktif Et", ActivateKeyFromLicenseView));
        form.Children.Add(Action("API Kontrol Et", async (_, _) => await RefreshLicenseStatusAsync()));
        root.Children.Add(Card(form));

        // TxtApiStatus.Text and _licenseUnlocked are read when the view is built, so the panel
        // only shows new values after ShowModule rebuilds it.
        var info = ReadOnlyText(
            "Lisans Durumu\n" + Line() + "\n" +
            "Uygulama       : SellaRia " + AppVersion + "\n" +
            "Cihaz Kimliği  : " + global::MelrerexLicenseCore.MelrerexLicense.GetDeviceId() + "\n" +
            "Model          : SINGLE_LICENSE\n" +
            "Kullanım       : " + (_licenseUnlocked ? "AÇIK" : "KİLİTLİ") + "\n" +
            "Kural          : Bir EXE'de lisans girişi tüm Melrerex Suite uygulamalarını açar.\n" +
            "API Durumu     : " + TxtApiStatus.Text + "\n" +
            "Dashboard      : Cihaz kaydı açılışta arka planda gönderilir.\n\n" +
            "Kayıt Mantığı\n" + Line() + "\n" +
            "1. Lisans veya deneme aktif değilse diğer modüller kullanılamaz.\n" +
            "2. API aktif cevap verse bile bu cihazda lokal kayıt oluşmadan kullanım açılmaz.\n" +
            "3. Ad soyad, e-posta ve telefon girilirse 15 günlük deneme başlar.\n" +
            "4. Deneme cihaz kimliğiyle eşleşir ve tüm Melrerex EXE'lerini açar.\n" +
            "5. API açıksa kayıt merkezi API'ye de yazılır; API kapalıysa lokal deneme başlar.\n" +
            "6. Lisans anahtarı girilirse lokal suite lisansı aktif olur.\n" +
            "7. Lisans biterse veriler silinmez; işlem ekranları kilitlenir.");
        Grid.SetRow(info, 1);
        root.Children.Add(Card(info, 1));
        return root;
    }

    /// <summary>
    /// async void is used because this is a button handler; after the API call the screen switches
    /// to Dashboard only if a local license now unlocks the app.
    /// </summary>
    private async void StartTrialFromLicenseView(object sender, RoutedEventArgs e)
    {
        var name = Value("LicenseFullName");
        var email = Value("LicenseEmail");
        var phone = Value("LicensePhone");
        // All three contact fields are required; Value returns an empty string for an untouched
        // placeholder, so a field still showing its label counts as empty.
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(phone))
        {
            MessageBox.Show("15 günlük deneme için ad soyad, e-posta ve telefon gerekli.", AppName);
            return;
        }

        // The trial request goes through _apiClient, and its result is applied like any other API
        // answer, unlocking only through the local license check.
        var result = await _apiClient.StartTrialAsync(name, email, phone, AppVersion);
        SetLicenseStateFromApiResult(result);
        MessageBox.Show(result.Status, AppName);
        // Rebuilding also refreshes the license panel with the new status.
        ShowModule(_licenseUnlocked ? ModuleKey.Dashboard : ModuleKey.License);
    }

    /// <summary>
    /// Same flow as StartTrialFromLicenseView but with a license key; an empty key shows guidance
    /// toward the trial instead.
    /// </summary>
    private async void ActivateKeyFromLicenseView(object sender, RoutedEventArgs e)
    {
        var key = Value("LicenseKey");
        if (string.IsNullOrWhiteSpace(key))
        {
            MessageBox.Show("Lisans anahtarı yoksa ad soyad, e-posta ve telefon girip 15 günlük denemeyi başlatabilirsiniz.", AppName);
            return;
        }

        var result = await _apiClient.ActivateKeyAsync(key, AppVersion);
        SetLicenseStateFromApiResult(result);
        MessageBox.Show(result.Status, AppName);
        ShowModule(_licenseUnlocked ? ModuleKey.Dashboard : ModuleKey.License);
    }

    /// <summary>
    /// Re-runs device registration on demand and rebuilds the License view so its text shows the
    /// new status.
    /// </summary>
    private async Task RefreshLicenseStatusAsync()
    {
        var result = await _apiClient.RegisterAndVerifyAsync(AppVersion);
        SetLicenseStateFromApiResult(result);
        ShowModule(ModuleKey.License);
    }

    /// <summary>
    /// Standard two-row layout: an auto-height row for the form and a star row for the grid or text
    /// below it.
    /// </summary>
    private Grid ModuleShell()
    {
        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        return grid;
    }

    /// <summary>
    /// Wraps content in a styled border and places it in the given grid row.
    /// </summary>
    private static Border Card(UIElement child, int row = 0)
    {
        var border = new Border { Background = Brush("#111827"), BorderBrush = Brush("#1E293B"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(16) };
        // Only row 0 gets a bottom margin, which separates the form card from the content card
        // below it.
        border.Margin = row == 0 ? new Thickness(0, 0, 0, 16) : new Thickness(0);
        border.Child = child;
        Grid.SetRow(border, row);
        return border;
    }

    /// <summary>
    /// Dashboard tile with a small title and a large value drawn in the accent brush.
    /// </summary>
    private static Border MetricCard(string title, string value, string accent = "#10B981")
    {
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = title, Foreground = Brush("#94A3B8"), FontSize = 11, FontWeight = FontWeights.Bold });
        panel.Children.Add(new TextBlock { Text = value, Foreground = Brush(accent), FontSize = 22, FontWeight = FontWeights.Black, Margin = new Thickness(0, 6, 0, 0) });
        var border = new Border { Background = Brush("#111827"), BorderBrush = Brush("#1E293B"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(8), Padding = new Thickness(16), Margin = new Thickness(0, 0, 10, 10) };
        border.Child = panel;
        return border;
    }

    /// <summary>
    /// Columns are generated from the row type's public properties, so record classes double as
    /// grid schemas, and computed properties such as RemainingAmount show up as columns.
    /// </summary>
    private DataGrid DataGridFor(IEnumerable rows) => new()
    {
        ItemsSource = rows,
        AutoGenerateColumns = true,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
    };

    /// <summary>
    /// Read-only multi-line text box in a monospace font, used for reports and summaries.
    /// </summary>
    private static TextBox ReadOnlyText(string text) => new()
    {
        Text = text,
        IsReadOnly = true,
        AcceptsReturn = true,
        TextWrapping = TextWrapping.Wrap,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        Background = Brush("#0F172A"),
        Foreground = Brush("#DDE8F8"),
        BorderBrush = Brush("#1E293B"),
        FontFamily = new FontFamily("Consolas"),
        FontSize = 13,
        Padding = new Thickness(14)
    };

    /// <summary>
    /// Adds a labelled TextBox that uses its label as placeholder text and registers it under key
    /// for Value and SetValue.
    /// </summary>
    private void AddInput(Panel panel, string key, string label, double width, string value = "")
    {
        var input = new TextBox { Width = width, Text = value };
        // Focus clears the placeholder only when the text still equals the label, so typed content
        // is kept.
        input.GotFocus += (_, _) => { if (input.Text == label) input.Clear(); };
        input.LostFocus += (_, _) => { if (string.IsNullOrWhiteSpace(input.Text)) input.Text = label; };
        // An empty initial value shows the label, so Value must treat the label text as empty.
        if (string.IsNullOrWhiteSpace(value)) input.Text = label;
        input.ToolTip = label;
        // Reusing a key replaces the earlier control in the map.
        _inputs[key] = input;
        panel.Children.Add(FieldWrap(label, input, width));
    }

    /// <summary>
    /// Adds a labelled ComboBox over fixed options and registers it under key.
    /// </summary>
    private void AddCombo(Panel panel, string key, string label, double width, string[] options)
    {
        // Index 0 is preselected, so an untouched combo yields its first option rather than an
        // empty string.
        var combo = new ComboBox { Width = width, ItemsSource = options, SelectedIndex = 0, ToolTip = label };
        _inputs[key] = combo;
        panel.Children.Add(FieldWrap(label, combo, width));
    }

    /// <summary>
    /// Stacks a bold caption above the control inside a fixed-width wrapper for the WrapPanel
    /// forms.
    /// </summary>
    private static StackPanel FieldWrap(string label, UIElement child, double width)
    {
        var wrap = new StackPanel { Width = width, Margin = new Thickness(0, 0, 12, 10) };
        wrap.Children.Add(new TextBlock { Text = label, Foreground = Brush("#CBD5E1"), FontSize = 11, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 5) });
        wrap.Children.Add(child);
        return wrap;
    }

    /// <summary>
    /// Creates a form button with the shared ActionButton style and a background color.
    /// </summary>
    private static Button Action(string text, RoutedEventHandler handler, string color = "#10B981")
    {
        // The style is looked up through the main window's resources, so that window must define
        // an ActionButton resource, which FindResource requires.
        var button = new Button { Content = text, Background = Brush(color), Style = (Style)Application.Current.MainWindow.FindResource("ActionButton") };
        button.Click += handler;
        return button;
    }

    /// <summary>
    /// Reads a form value by key; a missing key or an unknown control gives an empty string.
    /// </summary>
    private string Value(string key)
    {
        if (!_inputs.TryGetValue(key, out var control)) return "";
        // For a TextBox the ToolTip holds the label, which Clean uses to turn the placeholder into
        // an empty string and to trim real input. For example, an untouched Tutar box returns an
        // empty string, and " 250 " returns "250".
        return control switch
        {
            TextBox t => Clean(t.Text, t.ToolTip?.ToString() ?? ""),
            ComboBox c => c.SelectedItem?.ToString() ?? "",
            _ => ""
        };
    }

    /// <summary>
    /// Writes a value into a registered control; missing keys are ignored.
    /// </summary>
    private void SetValue(string key, string value)
    {
        if (!_inputs.TryGetValue(key, out var control)) return;
        if (control is TextBox t) t.Text = value;
        if (control is ComboBox c) c.SelectedItem = value;
    }

    /// <summary>
    /// Overwrites all site settings from the form, records the before and after state, and
    /// persists.
    /// </summary>
    private void SaveBuilding()
    {
        if (!EnsureLicensedForAction()) return;
        // The pre-edit JSON snapshot becomes the audit entry's before value.
        var old = Snapshot(_store.Settings);
        _store.Settings.SiteName = Value("SiteName");
        _store.Settings.Address = Value("Address");
        // Non-numeric counts are stored as 0 through ToInt.
        _store.Settings.BlockCount = ToInt(Value("BlockCount"));
        _store.Settings.FloorCount = ToInt(Value("FloorCount"));
        _store.Settings.ApartmentCount = ToInt(Value("ApartmentCount"));
        _store.Settings.ManagerName = Value("ManagerName");
        _store.Settings.ManagerPhone = Value("ManagerPhone");
        _store.Settings.TaxInfo = Value("TaxInfo");
        _store.Settings.BankInfo = Value("BankInfo");
        _store.Settings.Iban = Value("Iban");
        _store.Settings.LogoPath = Value("LogoPath");
        _store.Settings.AuthorizedPerson = Value("AuthorizedPerson");
        _store.Settings.UpdatedAt = Now();
        // Settings are a single record, so the audit always uses record id 1.
        Audit("settings", 1, "update", old, Snapshot(_store.Settings));
        SaveStore();
        ShowModule(ModuleKey.Building);
    }

    /// <summary>
    /// Dispatches the form save to the upsert for the current module, then persists and rebuilds so
    /// the grid shows the change.
    /// </summary>
    private void SaveCurrentRecord(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        // Modules not listed here perform no upsert, yet SaveStore and the rebuild still run.
        switch (_currentModule)
        {
            case ModuleKey.Apartments: UpsertApartment(); break;
            case ModuleKey.Residents: UpsertResident(); break;
            case ModuleKey.IncomeExpense: UpsertCash("GelirGider"); break;
            case ModuleKey.Cash: UpsertCash("Kasa"); break;
            case ModuleKey.Maintenance: UpsertMaintenance(); break;
            case ModuleKey.Announcements: UpsertAnnouncement(); break;
            case ModuleKey.Meetings: UpsertMeeting(); break;
            case ModuleKey.Documents: UpsertDocument(); break;
            case ModuleKey.Users: UpsertUser(); break;
        }
        // Every upsert has already added its audit entry in memory, and this call writes both the
        // record and that entry.
        SaveStore();
        ShowModule(_currentModule);
    }

    /// <summary>
    /// Creates or updates an Apartment from the form fields; the other Upsert methods follow the
    /// same pattern.
    /// </summary>
    private void UpsertApartment()
    {
        var id = ToInt(Value("Id"));
        // An Id of 0 or an unknown Id creates a new record, and the audit action is then "create".
        var record = id > 0 ? _store.Apartments.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        if (record is null)
        {
            record = new Apartment { Id = NextId(_store.Apartments), CreatedAt = Now() };
        }
        // Block letters are upper-cased so the grid sorting and the debt labels stay consistent.
        record.Block = Value("Block").ToUpperInvariant();
        record.Floor = Value("Floor");
        record.ApartmentNo = Value("ApartmentNo");
        record.SquareMeters = ToDouble(Value("SquareMeters"));
        record.ApartmentType = Value("ApartmentType");
        record.OwnerName = Value("OwnerName");
        record.TenantName = Value("TenantName");
        record.Phone = Value("Phone");
        record.Email = Value("Email");
        record.MonthlyDues = ToDouble(Value("MonthlyDues"));
        record.Status = Value("Status");
        Touch(record);
        // An updated record is already in the list, so only a new one is appended.
        if (!_store.Apartments.Contains(record)) _store.Apartments.Add(record);
        // Snapshot returns an empty string for null, so an empty old value means the record was
        // just created.
        Audit("apartments", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Creates or updates a Resident; Status is not a form field here and is derived from the
    /// move-out date.
    /// </summary>
    private void UpsertResident()
    {
        var id = ToInt(Value("Id"));
        var record = id > 0 ? _store.Residents.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        // New residents start Aktif; existing ones keep their Id and CreatedAt.
        if (record is null) record = new Resident { Id = NextId(_store.Residents), CreatedAt = Now(), Status = "Aktif" };
        record.FullName = Value("FullName");
        record.Phone = Value("Phone");
        record.Email = Value("Email");
        record.NationalId = Value("NationalId");
        record.ApartmentId = ToInt(Value("ApartmentId"));
        record.Role = Value("Role");
        record.VehiclePlate = Value("VehiclePlate").ToUpperInvariant();
        record.MoveInDate = Value("MoveInDate");
        record.MoveOutDate = Value("MoveOutDate");
        record.EmergencyContact = Value("EmergencyContact");
        record.Notes = Value("Notes");
        // Any non-blank move-out date marks the resident Tasindi, and clearing it makes them Aktif
        // again. Dashboard counts and DebtRows use the Aktif status.
        record.Status = string.IsNullOrWhiteSpace(record.MoveOutDate) ? "Aktif" : "Tasindi";
        Touch(record);
        if (!_store.Residents.Contains(record)) _store.Residents.Add(record);
        Audit("residents", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Shared by the income/expense and cash views; source records which view saved the movement.
    /// </summary>
    private void UpsertCash(string source)
    {
        var id = ToInt(Value("Id"));
        var record = id > 0 ? _store.CashMovements.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        if (record is null) record = new CashMovement { Id = NextId(_store.CashMovements), CreatedAt = Now() };
        record.Type = Value("Type");
        record.Category = Value("Category");
        record.Amount = ToDouble(Value("Amount"));
        record.Method = Value("Method");
        record.Iban = Value("Iban");
        record.DocumentPath = Value("DocumentPath");
        // A blank or unparseable date becomes today, and a valid one is normalised to yyyy-MM-dd.
        record.Date = DefaultDate(Value("Date"));
        record.Description = Value("Description");
        // ActiveRecords hides Source Kasa from the income/expense view, so entries made in the
        // cash view appear only there.
        record.Source = source;
        Touch(record);
        if (!_store.CashMovements.Contains(record)) _store.CashMovements.Add(record);
        Audit("cash_movements", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Creates or updates a MaintenanceRequest from the form.
    /// </summary>
    private void UpsertMaintenance()
    {
        var id = ToInt(Value("Id"));
        var record = id > 0 ? _store.Maintenance.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        if (record is null) record = new MaintenanceRequest { Id = NextId(_store.Maintenance), CreatedAt = Now() };
        record.Subject = Value("Subject");
        record.Reporter = Value("Reporter");
        record.ApartmentId = ToInt(Value("ApartmentId"));
        record.Area = Value("Area");
        record.Priority = Value("Priority");
        // Setting Tamamlandi here changes only the status; the expense booking happens in
        // CompleteMaintenance.
        record.Status = Value("Status");
        record.Vendor = Value("Vendor");
        record.Cost = ToDouble(Value("Cost"));
        record.PhotoPath = Value("PhotoPath");
        record.Description = Value("Description");
        Touch(record);
        if (!_store.Maintenance.Contains(record)) _store.Maintenance.Add(record);
        Audit("maintenance_requests", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Creates or updates an Announcement; nothing is sent, only stored.
    /// </summary>
    private void UpsertAnnouncement()
    {
        var id = ToInt(Value("Id"));
        var record = id > 0 ? _store.Announcements.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        if (record is null) record = new Announcement { Id = NextId(_store.Announcements), CreatedAt = Now() };
        record.Type = Value("Type");
        record.Title = Value("Title");
        record.Message = Value("Message");
        record.Channel = Value("Channel");
        record.Status = Value("Status");
        Touch(record);
        if (!_store.Announcements.Contains(record)) _store.Announcements.Add(record);
        Audit("announcements", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Creates or updates a MeetingRecord.
    /// </summary>
    private void UpsertMeeting()
    {
        var id = ToInt(Value("Id"));
        var record = id > 0 ? _store.Meetings.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        if (record is null) record = new MeetingRecord { Id = NextId(_store.Meetings), CreatedAt = Now() };
        // The meeting date is normalised like other dates, with today used when it is unparseable.
        record.MeetingDate = DefaultDate(Value("MeetingDate"));
        record.DecisionNo = Value("DecisionNo");
        record.Participants = Value("Participants");
        record.Agenda = Value("Agenda");
        record.Decisions = Value("Decisions");
        record.VoteResult = Value("VoteResult");
        record.Status = Value("Status");
        Touch(record);
        if (!_store.Meetings.Contains(record)) _store.Meetings.Add(record);
        Audit("meetings", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Creates or updates a DocumentRecord; FilePath is stored as text and the file itself is not
    /// touched.
    /// </summary>
    private void UpsertDocument()
    {
        var id = ToInt(Value("Id"));
        var record = id > 0 ? _store.Documents.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        if (record is null) record = new DocumentRecord { Id = NextId(_store.Documents), CreatedAt = Now() };
        record.Category = Value("Category");
        record.Title = Value("Title");
        record.FilePath = Value("FilePath");
        record.ApartmentId = ToInt(Value("ApartmentId"));
        record.RelatedRecord = Value("RelatedRecord");
        record.Notes = Value("Notes");
        Touch(record);
        if (!_store.Documents.Contains(record)) _store.Documents.Add(record);
        Audit("documents", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Creates or updates an AppUser; unlike for residents, Status comes from the form combo.
    /// </summary>
    private void UpsertUser()
    {
        var id = ToInt(Value("Id"));
        var record = id > 0 ? _store.Users.FirstOrDefault(x => x.Id == id) : null;
        var old = Snapshot(record);
        if (record is null) record = new AppUser { Id = NextId(_store.Users), CreatedAt = Now(), Status = "Aktif" };
        record.FullName = Value("FullName");
        record.Email = Value("Email");
        record.Role = Value("Role");
        record.Phone = Value("Phone");
        record.Status = Value("Status");
        Touch(record);
        if (!_store.Users.Contains(record)) _store.Users.Add(record);
        Audit("users", record.Id, old == "" ? "create" : "update", old, Snapshot(record));
    }

    /// <summary>
    /// Copies the selected row into the form by reflection, matching each field key to a property
    /// of the same name.
    /// </summary>
    private void LoadSelectedRecord(object sender, RoutedEventArgs e)
    {
        if (_activeGrid?.SelectedItem is null) return;
        var item = _activeGrid.SelectedItem;
        foreach (var field in FieldsFor(_currentModule))
        {
            // Field keys with no matching property on the row type are skipped, so the forms and
            // record classes must share names.
            var property = item.GetType().GetProperty(field.Key);
            // Amounts are written in the Turkish form that ToDouble reads back.
            if (property is not null) SetValue(field.Key, Convert.ToString(property.GetValue(item), CultureInfo.GetCultureInfo("tr-TR")) ?? "");
        }
    }

    /// <summary>
    /// Removes or deactivates the selected record, depending on the module and the archive flag,
    /// after a confirmation.
    /// </summary>
    private void SoftDeleteSelected(bool archive)
    {
        if (!EnsureLicensedForAction()) return;
        // Only SoftRecord rows qualify, so grids holding DebtRow or DeletedRecord rows show the
        // notice instead.
        if (_activeGrid?.SelectedItem is not SoftRecord record)
        {
            MessageBox.Show("Silmek veya pasifleştirmek için bir kayıt seçin.", AppName);
            return;
        }
        // The table name goes into the audit and the DeletedRecord entry, and RestoreByKey must
        // recognise it later.
        var table = TableNameFor(_currentModule);
        // Each warning names the module-specific outcome before the user confirms.
        var warning = _currentModule switch
        {
            ModuleKey.Apartments => "Bu daireye bağlı aidat, ödeme ve sakin kayıtları olabilir. Silmek yerine pasifleştirmek daha güvenlidir. Devam edilsin mi?",
            ModuleKey.Residents => "Sakini silmek yerine taşındı/pasif yapmak önerilir. Devam edilsin mi?",
            ModuleKey.Meetings => "Karar defteri kaydı silinmez; iptal edildi olarak işaretlenecek. Devam edilsin mi?",
            _ => "Seçili kayıt loglanarak arşivlenecek. Devam edilsin mi?"
        };
        if (MessageBox.Show(warning, AppName, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        var old = Snapshot(record);
        // There are three outcomes. Meetings become Iptal and stay listed. Apartments or residents
        // with archive false become Pasif or Tasindi. Every other case is a real soft delete, so
        // for other modules the Pasifleştir button also deletes.
        if (_currentModule == ModuleKey.Meetings)
        {
            record.Status = "Iptal";
            record.IsDeleted = false;
        }
        else if (_currentModule is ModuleKey.Apartments or ModuleKey.Residents && !archive)
        {
            record.Status = _currentModule == ModuleKey.Residents ? "Tasindi" : "Pasif";
            record.IsDeleted = false;
        }
        else
        {
            // A soft delete keeps the object in its list; the IsDeleted filter hides it from grids
            // and totals.
            record.IsDeleted = true;
            // Only Aktif becomes Silindi, and RestoreByKey turns Silindi back into Aktif, while
            // any other status is kept through both steps.
            record.Status = record.Status == "Aktif" ? "Silindi" : record.Status;
            // The pre-change snapshot is kept so the Audit view can list and restore the record.
            _store.DeletedRecords.Add(new DeletedRecord
            {
                Id = NextId(_store.DeletedRecords),
                TableName = table,
                RecordId = record.Id,
                DeletedAt = Now(),
                DeletedBy = CurrentUser(),
                Snapshot = old
            });
        }
        Touch(record);
        // The action name follows the resulting flag, giving delete/archive for soft deletes and
        // passive for the status-only branches.
        Audit(table, record.Id, record.IsDeleted ? "delete/archive" : "passive", old, Snapshot(record));
        SaveStore();
        ShowModule(_currentModule);
    }

    /// <summary>
    /// Creates one due for the given period for each active apartment that does not already have
    /// one, so a repeated click creates nothing new.
    /// </summary>
    private void CreateMonthlyDues(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        var period = Value("Period");
        var due = DefaultDate(Value("DueDate"));
        var created = 0;
        // Deleted and Pasif apartments get no dues.
        foreach (var apartment in _store.Apartments.Where(x => !x.IsDeleted && x.Status != "Pasif"))
        {
            // A non-deleted due for the same period and apartment blocks a duplicate. For example,
            // with three active apartments of which one already has a due for the period, two
            // records are created.
            if (_store.Dues.Any(x => !x.IsDeleted && x.Period == period && x.ApartmentId == apartment.Id)) continue;
            // The amount comes from the apartment's MonthlyDues, and NextId re-reads Dues on each
            // pass, so the ids increase as records are added.
            var record = new DueRecord
            {
                Id = NextId(_store.Dues),
                ApartmentId = apartment.Id,
                Period = period,
                Amount = apartment.MonthlyDues,
                PaidAmount = 0,
                DueDate = due,
                Status = "Bekliyor",
                Description = "Toplu aidat",
                CreatedAt = Now()
            };
            Touch(record);
            _store.Dues.Add(record);
            Audit("dues", record.Id, "create_bulk", "", Snapshot(record));
            created++;
        }
        // The store is saved even when the count is 0.
        SaveStore();
        ShowModule(ModuleKey.Dues);
        MessageBox.Show($"{created} aidat kaydı oluşturuldu.", AppName);
    }

    /// <summary>
    /// Adds one due from the form for any apartment id; the period is taken as typed.
    /// </summary>
    private void SaveSingleDue(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        // A non-numeric apartment id becomes 0 and an unparseable amount becomes 0.
        var record = new DueRecord
        {
            Id = NextId(_store.Dues),
            ApartmentId = ToInt(Value("ApartmentId")),
            Period = Value("Period"),
            Amount = ToDouble(Value("Amount")),
            PaidAmount = 0,
            DueDate = DefaultDate(Value("DueDate")),
            Description = Value("Description"),
            Status = "Bekliyor",
            CreatedAt = Now()
        };
        Touch(record);
        _store.Dues.Add(record);
        Audit("dues", record.Id, "create", "", Snapshot(record));
        SaveStore();
        ShowModule(ModuleKey.Dues);
    }

    /// <summary>
    /// Applies a payment to the selected due and records it three times: on the due, as a
    /// PaymentRecord, and as income in the cash book.
    /// </summary>
    private void TakePayment(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        // The grid must be the dues grid and a due must be selected.
        if (_activeGrid?.SelectedItem is not DueRecord due)
        {
            MessageBox.Show("Ödeme almak için aidat kaydı seçin.", AppName);
            return;
        }
        // Amounts are parsed in Turkish form, so 1.250,50 is read as 1250.5.
        var amount = ToDouble(Value("PaymentAmount"));
        // A blank or zero amount means paying the full remainder.
        if (amount <= 0) amount = due.RemainingAmount;
        // Nothing happens when the due is already settled.
        if (amount <= 0) return;
        var old = Snapshot(due);
        // Overpayment is capped. For example, a 500 due with 200 paid has a remainder of 300; an
        // input of 400 records 300, and an input of 100 leaves 200.
        amount = Math.Min(amount, due.RemainingAmount);
        due.PaidAmount += amount;
        due.PaymentDate = DateTime.Today.ToString("yyyy-MM-dd");
        due.PaymentMethod = Value("PaymentMethod");
        // A tolerance of 0.01 absorbs floating-point leftovers, so a remainder at or under one
        // kuruş counts as paid.
        due.Status = due.RemainingAmount <= 0.01 ? "Odendi" : "Kismi Odeme";
        Touch(due);
        // The PaymentRecord links back through DueId and copies the period that the dashboard's
        // monthly collection total sums.
        var payment = new PaymentRecord { Id = NextId(_store.Payments), DueId = due.Id, ApartmentId = due.ApartmentId, Period = due.Period, Amount = amount, Method = due.PaymentMethod, Date = DateTime.Today.ToString("yyyy-MM-dd"), Description = $"Aidat tahsilatı / Aidat ID {due.Id}", CreatedAt = Now() };
        Touch(payment);
        _store.Payments.Add(payment);
        // The income movement is what makes CashBalance include the payment.
        _store.CashMovements.Add(new CashMovement { Id = NextId(_store.CashMovements), Type = "Gelir", Category = "Aidat", Amount = amount, Method = due.PaymentMethod, Date = payment.Date, Description = payment.Description, Source = "Aidat", CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser() });
        Audit("dues", due.Id, "payment", old, Snapshot(due));
        SaveStore();
        ShowModule(ModuleKey.Dues);
    }

    /// <summary>
    /// Marks the selected maintenance request complete and books its cost as an expense the first
    /// time.
    /// </summary>
    private void CompleteMaintenance(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        // Without a MaintenanceRequest selected the click does nothing.
        if (_activeGrid?.SelectedItem is not MaintenanceRequest m) return;
        var old = Snapshot(m);
        // Captured before the status changes, because the expense check below needs the previous
        // state.
        var wasCompleted = m.Status == "Tamamlandi";
        m.Status = "Tamamlandi";
        Touch(m);
        // Only a positive cost is booked as an expense, and only when the request was not already
        // completed, so one repair is booked once.
        if (m.Cost > 0 && !wasCompleted)
        {
            _store.CashMovements.Add(new CashMovement { Id = NextId(_store.CashMovements), Type = "Gider", Category = "Bakım / Arıza", Amount = m.Cost, Date = DateTime.Today.ToString("yyyy-MM-dd"), Description = m.Subject, Source = "Bakım", CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser() });
        }
        Audit("maintenance_requests", m.Id, "complete", old, Snapshot(m));
        SaveStore();
        ShowModule(ModuleKey.Maintenance);
    }

    /// <summary>
    /// Cancels a cash movement by adding an opposite one with the same amount; the original stays
    /// visible.
    /// </summary>
    private void ReverseCash(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        if (_activeGrid?.SelectedItem is not CashMovement c) return;
        var old = Snapshot(c);
        // Income becomes expense and anything else becomes income. For example, reversing income
        // of 1000 adds an expense of 1000, and the pair nets to zero in CashBalance.
        var reverse = new CashMovement { Id = NextId(_store.CashMovements), Type = c.Type == "Gelir" ? "Gider" : "Gelir", Category = "Geri Alma", Amount = c.Amount, Method = c.Method, Date = DateTime.Today.ToString("yyyy-MM-dd"), Description = $"Geri alma: {c.Id} - {c.Description}", Source = "Reverse", CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser() };
        _store.CashMovements.Add(reverse);
        // The audit entry is filed under the original's id, with the new reversal's snapshot as
        // the after value.
        Audit("cash_movements", c.Id, "reverse", old, Snapshot(reverse));
        SaveStore();
        ShowModule(ModuleKey.Cash);
    }

    /// <summary>
    /// Restores the record behind the selected DeletedRecord entry after confirmation.
    /// </summary>
    private void RestoreDeleted(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        // Only works in the Audit view, where _activeGrid lists DeletedRecord rows.
        if (_activeGrid?.SelectedItem is not DeletedRecord record) return;
        if (MessageBox.Show("Seçili kayıt geri yüklensin mi?", AppName, MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
        // Basit geri yükleme: kayıt tipine göre IsDeleted false yapılır.
        if (RestoreByKey(record.TableName, record.RecordId))
        {
            // The stored pre-delete snapshot becomes the before value, and the after value is
            // empty.
            Audit(record.TableName, record.RecordId, "restore", record.Snapshot, "");
            // The entry is removed only after a successful restore, so a failed lookup leaves it
            // listed.
            _store.DeletedRecords.Remove(record);
            SaveStore();
            ShowModule(ModuleKey.Audit);
        }
    }

    private bool RestoreByKey(string table, int id)
    {
        // The table keys must match the names written by TableNameFor and the Audit calls. An
        // unknown key returns false, and the DeletedRecord entry is then kept.
        SoftRecord? record = table switch
        {
            "apartments" => _store.Apartments.FirstOrDefault(x => x.Id == id),
            "residents" => _store.Residents.FirstOrDefault(x => x.Id == id),
            "dues" => _store.Dues.FirstOrDefault(x => x.Id == id),
            "cash_movements" => _store.CashMovements.FirstOrDefault(x => x.Id == id),
            "maintenance_requests" => _store.Maintenance.FirstOrDefault(x => x.Id == id),
            "announcements" => _store.Announcements.FirstOrDefault(x => x.Id == id),
            "meetings" => _store.Meetings.FirstOrDefault(x => x.Id == id),
            "documents" => _store.Documents.FirstOrDefault(x => x.Id == id),
            "users" => _store.Users.FirstOrDefault(x => x.Id == id),
            _ => null
        };
        // Only the flag and the Silindi status are reverted, and the other fields are not rebuilt
        // from the snapshot.
        if (record is null) return false;
        record.IsDeleted = false;
        if (record.Status == "Silindi") record.Status = "Aktif";
        Touch(record);
        return true;
    }

    /// <summary>
    /// Re-runs the debt query with the current Search text and swaps the grid source without
    /// rebuilding the view.
    /// </summary>
    private void RefreshDebtGrid()
    {
        if (_activeGrid is not null) _activeGrid.ItemsSource = DebtRows(Value("Search"));
    }

    /// <summary>
    /// Groups unpaid, non-deleted dues by apartment into one summary row each, then filters by
    /// search and sorts by remaining amount, largest first.
    /// </summary>
    private List<DebtRow> DebtRows(string search)
    {
        // Lower-casing both sides makes the search case-insensitive, and null or whitespace means
        // no filter.
        search = (search ?? "").Trim().ToLowerInvariant();
        // Only dues with a positive remainder take part, so the totals cover open dues only. For
        // example, dues of 500 and 300 with 100 paid give a total of 800, paid of 100 and a
        // remainder of 700.
        return _store.Dues
            .Where(x => !x.IsDeleted && x.RemainingAmount > 0)
            .GroupBy(x => x.ApartmentId)
            .Select(group =>
            {
                // The apartment lookup ignores IsDeleted, so debts of archived apartments still
                // get their label.
                var apartment = _store.Apartments.FirstOrDefault(x => x.Id == group.Key);
                // The first active, non-deleted resident of the apartment supplies the name and
                // phone.
                var resident = _store.Residents.FirstOrDefault(x => !x.IsDeleted && x.ApartmentId == group.Key && x.Status == "Aktif");
                var total = group.Sum(x => x.Amount);
                var paid = group.Sum(x => x.PaidAmount);
                // The label is Block-ApartmentNo with stray dashes trimmed, so an empty block
                // gives just the number, and an unknown apartment gives # and its id. The person
                // falls back from the resident to the tenant and then to the owner, and the row is
                // Gecikmiş when any of its dues is past its date.
                return new DebtRow
                {
                    Apartment = apartment is null ? "#" + group.Key : $"{apartment.Block}-{apartment.ApartmentNo}".Trim('-'),
                    Person = resident?.FullName ?? (string.IsNullOrWhiteSpace(apartment?.TenantName) ? apartment?.OwnerName : apartment.TenantName) ?? "",
                    Phone = resident?.Phone ?? apartment?.Phone ?? "",
                    TotalDebt = total,
                    Paid = paid,
                    Remaining = total - paid,
                    Status = group.Any(x => DateTime.TryParse(x.DueDate, out var d) && d.Date < DateTime.Today) ? "Gecikmiş" : "Bekliyor"
                };
            })
            .Where(x => string.IsNullOrWhiteSpace(search) || x.Apartment.ToLowerInvariant().Contains(search) || x.Person.ToLowerInvariant().Contains(search) || x.Phone.ToLowerInvariant().Contains(search))
            .OrderByDescending(x => x.Remaining)
            .ToList();
    }

    /// <summary>
    /// Grid rows for the generic modules, without deleted records and with a fixed sort order;
    /// unlisted modules get an empty array.
    /// </summary>
    private IEnumerable ActiveRecords(ModuleKey module) => module switch
    {
        ModuleKey.Apartments => _store.Apartments.Where(x => !x.IsDeleted).OrderBy(x => x.Block).ThenBy(x => x.ApartmentNo).ToList(),
        ModuleKey.Residents => _store.Residents.Where(x => !x.IsDeleted).OrderBy(x => x.FullName).ToList(),
        ModuleKey.IncomeExpense => _store.CashMovements.Where(x => !x.IsDeleted && x.Source != "Kasa").OrderByDescending(x => x.Id).ToList(),
        ModuleKey.Cash => _store.CashMovements.Where(x => !x.IsDeleted).OrderByDescending(x => x.Id).ToList(),
        ModuleKey.Maintenance => _store.Maintenance.Where(x => !x.IsDeleted).OrderByDescending(x => x.Id).ToList(),
        ModuleKey.Announcements => _store.Announcements.Where(x => !x.IsDeleted).OrderByDescending(x => x.Id).ToList(),
        ModuleKey.Meetings => _store.Meetings.Where(x => !x.IsDeleted).OrderByDescending(x => x.Id).ToList(),
        ModuleKey.Documents => _store.Documents.Where(x => !x.IsDeleted).OrderByDescending(x => x.Id).ToList(),
        ModuleKey.Users => _store.Users.Where(x => !x.IsDeleted).OrderBy(x => x.FullName).ToList(),
        _ => Array.Empty<object>()
    };

    /// <summary>
    /// Form layout for each module as key, label, width and optional choices. Keys must equal
    /// record property names for LoadSelectedRecord, and the Upsert methods read the same keys.
    /// </summary>
    private FieldDef[] FieldsFor(ModuleKey module) => module switch
    {
        ModuleKey.Apartments =>
        [
            F("Id", "ID", 70), F("Block", "Blok", 80), F("Floor", "Kat", 80), F("ApartmentNo", "Daire no", 100),
            F("SquareMeters", "m2", 80), F("ApartmentType", "Daire tipi", 130), F("OwnerName", "Mülk sahibi", 180),
            F("TenantName", "Kiracı", 160), F("Phone", "Telefon", 140), F("Email", "E-posta", 180), F("MonthlyDues", "Aidat", 100),
            F("Status", "Durum", 140, "Dolu", "Bos", "Kiracida", "Mal sahibinde", "Pasif")
        ],
        ModuleKey.Residents =>
        [
            F("Id", "ID", 70), F("FullName", "Ad soyad", 190), F("Phone", "Telefon", 140), F("Email", "E-posta", 180),
            F("NationalId", "TC opsiyonel", 130), F("ApartmentId", "Daire ID", 90), F("Role", "Rol", 130, "Kiraci", "Ev sahibi", "Aile bireyi"),
            F("VehiclePlate", "Araç plakası", 120), F("MoveInDate", "Giriş tarihi", 130), F("MoveOutDate", "Çıkış tarihi", 130), F("EmergencyContact", "Acil kişi", 160), F("Notes", "Notlar", 220)
        ],
        ModuleKey.IncomeExpense or ModuleKey.Cash =>
        [
            F("Id", "ID", 70), F("Type", "Tip", 100, "Gelir", "Gider"), F("Category", "Kategori", 170),
            F("Amount", "Tutar", 110), F("Method", "Yöntem", 130, "Nakit", "Banka", "Kart", "Diğer"), F("Iban", "IBAN", 220), F("DocumentPath", "Belge yolu", 220), F("Date", "Tarih", 130), F("Description", "Açıklama", 260)
        ],
        ModuleKey.Maintenance =>
        [
            F("Id", "ID", 70), F("Subject", "Arıza konusu", 220), F("Reporter", "Bildiren", 150), F("ApartmentId", "Daire ID", 90),
            F("Area", "Alan", 140, "Daire", "Ortak alan"), F("Priority", "Öncelik", 120, "Normal", "Yuksek", "Acil"), F("Status", "Durum", 130, "Bekliyor", "Islemde", "Tamamlandi"),
            F("Vendor", "Firma / usta", 160), F("Cost", "Maliyet", 110), F("PhotoPath", "Fotoğraf yolu", 220), F("Description", "Açıklama", 240)
        ],
        ModuleKey.Announcements =>
        [
            F("Id", "ID", 70), F("Type", "Tür", 150, "Genel", "Aidat", "Toplanti", "Bakim", "Acil"), F("Title", "Başlık", 220),
            F("Message", "Mesaj", 320), F("Channel", "Kanal", 170, "Uygulama", "WhatsApp", "SMS", "E-posta"), F("Status", "Durum", 120, "Taslak", "Yayinda", "Pasif")
        ],
        ModuleKey.Meetings =>
        [
            F("Id", "ID", 70), F("MeetingDate", "Toplantı tarihi", 140), F("DecisionNo", "Karar no", 110), F("Participants", "Katılanlar", 260),
            F("Agenda", "Gündem", 260), F("Decisions", "Kararlar", 320), F("VoteResult", "Oylama", 140), F("Status", "Durum", 120, "Aktif", "Iptal")
        ],
        ModuleKey.Documents =>
        [
            F("Id", "ID", 70), F("Category", "Kategori", 150, "Fatura", "Sozlesme", "Sigorta", "Bakim", "Karar", "Makbuz", "Resim", "PDF"),
            F("Title", "Belge adı", 220), F("FilePath", "Dosya yolu", 260), F("ApartmentId", "Daire ID", 90), F("RelatedRecord", "Bağlı kayıt", 160), F("Notes", "Notlar", 240)
        ],
        ModuleKey.Users =>
        [
            F("Id", "ID", 70), F("FullName", "Ad soyad", 190), F("Email", "E-posta", 220), F("Phone", "Telefon", 140),
            F("Role", "Rol", 170, "Super Admin", "Yonetici", "Muhasebe", "Sakin"), F("Status", "Durum", 120, "Aktif", "Pasif")
        ],
        _ => Array.Empty<FieldDef>()
    };

    /// <summary>
    /// Shorthand for FieldDef; with no options given, the field becomes a TextBox.
    /// </summary>
    private static FieldDef F(string key, string label, double width, params string[] options) => new(key, label, width, options);

    /// <summary>
    /// Loads the data file, upgrades older layouts, and fills defaults. Nothing is written here, so
    /// the defaults are persisted by the next SaveStore.
    /// </summary>
    private void LoadStore()
    {
        try
        {
            if (File.Exists(_dataPath))
            {
                var json = File.ReadAllText(_dataPath);
                // A null deserialization result falls back to an empty store, and any read or
                // parse failure also resets to empty. The unread data file is copied aside before
                // the next save overwrites it.
                _store = JsonSerializer.Deserialize<ApartmanStore>(json, _jsonOptions) ?? new ApartmanStore();
                // Runs on the raw text, because the old collection names do not map to
                // ApartmanStore properties.
                MigrateLegacyStore(json);
            }
        }
        catch
        {
            _store = new ApartmanStore();
            _dataFileUnread = true;
            MessageBox.Show("Veri dosyası okunamadı, program boş kayıtla açıldı. Dosya ilk kayıttan önce yedeklenecek: " + _dataPath, AppName);
        }
        // A blank site name falls back to AppName.
        if (string.IsNullOrWhiteSpace(_store.Settings.SiteName)) _store.Settings.SiteName = AppName;
        // A default Super Admin user is added when no user with the fixed e-mail exists; the
        // comparison ignores case.
        if (!_store.Users.Any(x => x.Email.Equals("deniz.arslan@suite.example", StringComparison.OrdinalIgnoreCase)))
        {
            _store.Users.Add(new AppUser { Id = NextId(_store.Users), FullName = "Deniz Arslan", Email = "deniz.arslan@suite.example", Role = "Super Admin", Phone = "", Status = "Aktif", CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser() });
        }
    }

    /// <summary>
    /// Converts data from an older file layout. Each section runs only when its new list is still
    /// empty and the old array exists, so repeating it on later loads adds nothing.
    /// </summary>
    private void MigrateLegacyStore(string json)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // Old Units entries become apartments, and each one with a resident name also gets an
            // Aktif resident.
            if (!_store.Apartments.Any() && root.TryGetProperty("Units", out var units) && units.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in units.EnumerateArray())
                {
                    // A missing Id gets the next free one, a non-numeric Id throws and ends the
                    // whole migration in the catch, and the status is Dolu with a resident name or
                    // Bos without one.
                    var record = new Apartment
                    {
                        Id = item.TryGetProperty("Id", out var id) ? id.GetInt32() : NextId(_store.Apartments),
                        Block = Text(item, "Block").ToUpperInvariant(),
                        ApartmentNo = Text(item, "UnitNo"),
                        Floor = Text(item, "Floor"),
                        MonthlyDues = Number(item, "MonthlyDues"),
                        TenantName = Text(item, "ResidentName"),
                        Phone = Text(item, "ResidentPhone"),
                        Status = string.IsNullOrWhiteSpace(Text(item, "ResidentName")) ? "Bos" : "Dolu",
                        CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser()
                    };
                    _store.Apartments.Add(record);
                    // The resident points at the apartment's id, so the old resident name shows in
                    // DebtRows as the apartment's person.
                    if (!string.IsNullOrWhiteSpace(record.TenantName)) _store.Residents.Add(new Resident { Id = NextId(_store.Residents), FullName = record.TenantName, Phone = record.Phone, ApartmentId = record.Id, Role = "Kiraci", Status = "Aktif", CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser() });
                }
                // Only the unit migration writes an audit entry; the count includes every
                // apartment now in the list.
                Audit("migration", 1, "legacy_units_to_apartments", "", $"Migrated {_store.Apartments.Count} apartment(s)");
            }
            // Old Debts entries become dues. A status of Odendi counts as fully paid, and due
            // dates are set to today because the old entries carry none.
            if (!_store.Dues.Any() && root.TryGetProperty("Debts", out var debts) && debts.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in debts.EnumerateArray())
                {
                    _store.Dues.Add(new DueRecord
                    {
                        Id = item.TryGetProperty("Id", out var id) ? id.GetInt32() : NextId(_store.Dues),
                        ApartmentId = item.TryGetProperty("UnitId", out var unit) ? unit.GetInt32() : 0,
                        Period = Text(item, "Period"),
                        Amount = Number(item, "Amount"),
                        PaidAmount = Text(item, "Status") == "Odendi" ? Number(item, "Amount") : 0,
                        PaymentDate = Text(item, "PaidAt"),
                        Status = Text(item, "Status") == "Odendi" ? "Odendi" : "Bekliyor",
                        Description = Text(item, "Type"),
                        DueDate = DateTime.Today.ToString("yyyy-MM-dd"),
                        CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser()
                    });
                }
            }
            // Old Cashbook rows are kept with Source Legacy; the type text is copied as is, so
            // CashBalance counts anything but Gelir as an expense.
            if (!_store.CashMovements.Any() && root.TryGetProperty("Cashbook", out var cash) && cash.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in cash.EnumerateArray())
                {
                    _store.CashMovements.Add(new CashMovement
                    {
                        Id = item.TryGetProperty("Id", out var id) ? id.GetInt32() : NextId(_store.CashMovements),
                        Type = Text(item, "Type"), Category = Text(item, "Category"), Amount = Number(item, "Amount"), Description = Text(item, "Description"), Date = Text(item, "Date"),
                        Source = "Legacy", CreatedAt = Now(), UpdatedAt = Now(), UpdatedBy = CurrentUser()
                    });
                }
            }
            // Old Tasks become maintenance requests, with Kapali turned into Tamamlandi and the
            // estimated cost becoming the cost.
            if (!_store.Maintenance.Any() && root.TryGetProperty("Tasks", out var tasks) && tasks.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in tasks.EnumerateArray())
                {
                    _store.Maintenance.Add(new MaintenanceRequest
                    {
                        Id = item.TryGetProperty("Id", out var id) ? id.GetInt32() : NextId(_store.Maintenance),
                        Subject = Text(item, "Subject"), Cost = Number(item, "EstimatedCost"), Status = Text(item, "Status") == "Kapali" ? "Tamamlandi" : "Bekliyor",
                        CreatedAt = Text(item, "CreatedAt"), UpdatedAt = Now(), UpdatedBy = CurrentUser()
                    });
                }
            }
        }
        catch
        {
            // Eski dosya okunamasa bile yeni sistem çalışır.
        }
    }

    /// <summary>
    /// Returns a property as text; strings give their value, other kinds give their JSON text, and
    /// a missing property gives an empty string.
    /// </summary>
    private static string Text(JsonElement element, string property) => element.TryGetProperty(property, out var value) ? value.ToString() : "";

    /// <summary>
    /// Reads a number from a JSON property and also accepts numeric text.
    /// </summary>
    private static double Number(JsonElement element, string property)
    {
        if (!element.TryGetProperty(property, out var value)) return 0;
        return value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var number) ? number : ToDouble(value.ToString());
    }

    private void SaveStore()
    {
        // The data folder under the executable directory is created on first save. The file is
        // always rewritten in full, after a file that could not be read at start is copied aside.
        Directory.CreateDirectory(IOPath.GetDirectoryName(_dataPath)!);
        // The backup name is the data path plus a .yyyyMMddHHmmss.bak suffix, and the copy is made
        // once before the first overwrite.
        if (_dataFileUnread && File.Exists(_dataPath)) File.Copy(_dataPath, _dataPath + DateTime.Now.ToString(".yyyyMMddHHmmss") + ".bak");
        // Cleared so later saves do not create more backups.
        _dataFileUnread = false;
        // The store is serialised with the indented options; Encoding.UTF8 makes File.WriteAllText
        // write a byte order mark.
        File.WriteAllText(_dataPath, JsonSerializer.Serialize(_store, _jsonOptions), Encoding.UTF8);
        RefreshSidebar();
    }

    /// <summary>
    /// Appends an entry to the in-memory audit log; callers must call SaveStore afterwards for it
    /// to reach the file.
    /// </summary>
    private void Audit(string table, int recordId, string action, string before, string after)
    {
        _store.AuditLogs.Add(new AuditLog
        {
            Id = NextId(_store.AuditLogs),
            TableName = table,
            RecordId = recordId,
            Action = action,
            User = CurrentUser(),
            At = Now(),
            Before = before,
            After = after
        });
    }

    /// <summary>
    /// Stamps update time and user, and sets the creation time only when it is still empty, so
    /// creation times are never overwritten.
    /// </summary>
    private void Touch(SoftRecord record)
    {
        if (string.IsNullOrWhiteSpace(record.CreatedAt)) record.CreatedAt = Now();
        record.UpdatedAt = Now();
        record.UpdatedBy = CurrentUser();
    }

    /// <summary>
    /// Syncs the sidebar with the license flag; while locked the cash figure is hidden and the
    /// module buttons are disabled and faded.
    /// </summary>
    private void RefreshSidebar()
    {
        TxtSidebarCash.Text = _licenseUnlocked ? Money(CashBalance()) : "Kilitli";
        // BtnLicense and BtnDeveloper are not in this list; the License button is forced on below.
        foreach (var button in new[] { BtnDashboard, BtnBuilding, BtnApartments, BtnResidents, BtnDues, BtnDebts, BtnIncomeExpense, BtnCash, BtnMaintenance, BtnAnnouncements, BtnMeetings, BtnDocuments, BtnReports, BtnUsers, BtnAudit })
        {
            button.IsEnabled = _licenseUnlocked;
            button.Opacity = _licenseUnlocked ? 1 : .38;
        }
        BtnLicense.IsEnabled = true;
        BtnLicense.Opacity = 1;
    }

    /// <summary>
    /// Income is added and every other type subtracted over non-deleted movements. For example,
    /// income of 1000 and an expense of 300 give 700.
    /// </summary>
    private double CashBalance() => _store.CashMovements.Where(x => !x.IsDeleted).Sum(x => x.Type == "Gelir" ? x.Amount : -x.Amount);

    /// <summary>
    /// Timestamps are text in yyyy-MM-dd HH:mm:ss local time, which also sorts chronologically as a
    /// string.
    /// </summary>
    private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    /// <summary>
    /// The operating-system user name is written as UpdatedBy and as the audit user.
    /// </summary>
    private static string CurrentUser() => Environment.UserName;
    /// <summary>
    /// N2 uses the current culture, so 1234.5 shows as "1.234,50 TL" under Turkish settings and
    /// "1,234.50 TL" under English.
    /// </summary>
    private static string Money(double value) => $"{value:N2} TL";
    /// <summary>
    /// A 48-character dash rule under the headings of the text panels.
    /// </summary>
    private static string Line() => new('-', 48);
    /// <summary>
    /// Converts a colour string to a Brush through WPF's BrushConverter.
    /// </summary>
    private static Brush Brush(string value) => (Brush)new BrushConverter().ConvertFromString(value)!;
    /// <summary>
    /// Anything that is not a plain integer, including an empty string, becomes 0.
    /// </summary>
    private static int ToInt(string value) => int.TryParse(value, out var n) ? n : 0;
    /// <summary>
    /// Reads Turkish-formatted numbers: all dots are dropped as thousands separators and the comma
    /// becomes the decimal point. For example, "1.234,56" becomes "1234.56", which is 1234.56, and
    /// unparseable input gives 0.
    /// </summary>
    private static double ToDouble(string value) => double.TryParse((value ?? "").Replace(".", "").Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var n) ? n : 0;
    /// <summary>
    /// A parseable date is normalised to yyyy-MM-dd, and anything else becomes today's date.
    /// </summary>
    private static string DefaultDate(string value) => DateTime.TryParse(value, out var d) ? d.ToString("yyyy-MM-dd") : DateTime.Today.ToString("yyyy-MM-dd");

    /// <summary>
    /// Blank input, or input still equal to the placeholder label, gives an empty string; otherwise
    /// the value is trimmed.
    /// </summary>
    private static string Clean(string value, string label) => string.IsNullOrWhiteSpace(value) || value == label ? "" : value.Trim();

    /// <summary>
    /// Compact JSON of a record for the audit and deleted-record entries; null gives an empty
    /// string, which the Upsert methods use to detect a creation.
    /// </summary>
    private static string Snapshot(object? value) => value is null ? "" : JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = false });

    /// <summary>
    /// Largest existing id plus one, or 1 for an empty list. Soft-deleted records stay in their
    /// lists, so their ids are not reused; for example, ids 1, 2 and 5 give 6.
    /// </summary>
    private static int NextId<T>(IEnumerable<T> records) where T : IRecord => records.Any() ? records.Max(x => x.Id) + 1 : 1;

    /// <summary>
    /// Lists reminders: up to five unpaid dues by earliest due date and up to five open maintenance
    /// requests, newest first.
    /// </summary>
    private string UpcomingText()
    {
        // DueDate is sorted as text, which is chronological for yyyy-MM-dd strings.
        var dues = _store.Dues.Where(x => !x.IsDeleted && x.Status != "Odendi").OrderBy(x => x.DueDate).Take(5).Select(x => $"Aidat #{x.Id} - {x.DueDate} - {Money(x.RemainingAmount)}");
        var maintenance = _store.Maintenance.Where(x => !x.IsDeleted && x.Status != "Tamamlandi").OrderByDescending(x => x.Id).Take(5).Select(x => $"Bakım #{x.Id} - {x.Priority} - {x.Subject}");
        // Dues come first and the list is cut to eight, so five dues leave room for three
        // maintenance rows.
        var rows = dues.Concat(maintenance).Take(8).ToList();
        return rows.Any() ? string.Join("\n", rows) : "Yaklaşan hatırlatma yok.";
    }

    /// <summary>
    /// Text version of the top eight DebtRows for the dashboard and the TXT export.
    /// </summary>
    private string DebtorSummary()
    {
        // The padding widths of -10, -22 and 14 give left-aligned apartment and name columns and a
        // right-aligned amount in monospace text.
        var rows = DebtRows("").Take(8).Select(x => $"{x.Apartment,-10} {x.Person,-22} {Money(x.Remaining),14} {x.Status}");
        return rows.Any() ? string.Join("\n", rows) : "Borçlu daire yok.";
    }

    /// <summary>
    /// Shows the twelve most recent audit entries, newest first by Id.
    /// </summary>
    private string RecentAuditText()
    {
        var rows = _store.AuditLogs.OrderByDescending(x => x.Id).Take(12).Select(x => $"{x.At} | {x.Action,-14} | {x.TableName} #{x.RecordId}");
        return rows.Any() ? string.Join("\n", rows) : "Henüz işlem kaydı yok.";
    }

    /// <summary>
    /// Summary totals over non-deleted records, shown on the reports screen and written by every
    /// report export.
    /// </summary>
    private string ReportPreview() =>
        "Rapor Önizleme\n" + Line() + "\n" +
        $"Daire sayısı       : {_store.Apartments.Count(x => !x.IsDeleted)}\n" +
        $"Aktif sakin        : {_store.Residents.Count(x => !x.IsDeleted && x.Status == "Aktif")}\n" +
        $"Toplam aidat       : {Money(_store.Dues.Where(x => !x.IsDeleted).Sum(x => x.Amount))}\n" +
        $"Tahsil edilen      : {Money(_store.Payments.Where(x => !x.IsDeleted).Sum(x => x.Amount))}\n" +
        $"Bekleyen borç      : {Money(_store.Dues.Where(x => !x.IsDeleted).Sum(x => x.RemainingAmount))}\n" +
        $"Kasa bakiyesi      : {Money(CashBalance())}\n\n" +
        "Rapor butonları TXT/CSV dosyası üretir. PDF altyapısı için sonraki adımda yazdırma şablonları eklenebilir.";

    /// <summary>
    /// Hint text shown above the grid in the generic views.
    /// </summary>
    private string HintFor(ModuleKey module) => module switch
    {
        ModuleKey.Apartments => "Daireler doğrudan silinmek yerine pasifleştirilebilir. Bağlı sakin, aidat ve ödeme geçmişi korunur.",
        ModuleKey.Residents => "Sakin kaydında çıkış tarihi verilirse kişi taşındı/pasif mantığıyla geçmişte tutulur.",
        ModuleKey.Cash => "Kasa işlemlerinde silme ve geri alma mutlaka audit log yazar.",
        ModuleKey.Meetings => "Karar defteri kayıtları silinmez; iptal edildi durumuna alınır.",
        _ => "Kayıtlar eklenebilir, düzenlenebilir ve loglu şekilde silinebilir."
    };

    /// <summary>
    /// Page title for each module, with the app name as the fallback.
    /// </summary>
    private string TitleFor(ModuleKey module) => module switch
    {
        ModuleKey.Dashboard => "Ana Sayfa",
        ModuleKey.Building => "Apartman Bilgileri",
        ModuleKey.Apartments => "Daireler",
        ModuleKey.Residents => "Sakinler",
        ModuleKey.Dues => "Aidatlar ve Ödemeler",
        ModuleKey.Debts => "Borçlar",
        ModuleKey.IncomeExpense => "Gelir - Gider",
        ModuleKey.Cash => "Kasa / Banka",
        ModuleKey.Maintenance => "Bakım / Arıza",
        ModuleKey.Announcements => "Duyurular",
        ModuleKey.Meetings => "Toplantılar",
        ModuleKey.Documents => "Belgeler",
        ModuleKey.Reports => "Raporlar",
        ModuleKey.Users => "Kullanıcılar",
        ModuleKey.Audit => "Silinenler / Loglar",
        ModuleKey.License => "Lisans Durumu",
        ModuleKey.Developer => "Geliştirici",
        _ => AppName
    };

    /// <summary>
    /// Only Dashboard and Developer have their own subtitle; every other module shares one.
    /// </summary>
    private string SubtitleFor(ModuleKey module) => module switch
    {
        ModuleKey.Dashboard => "Daire merkezli profesyonel apartman ve site yönetimi",
        ModuleKey.Developer => "Geliştirici bilgileri, lisans sahibi ve iletişim kanalları",
        _ => "Ekle, düzenle, güvenli sil, arşivle ve işlem geçmişini izle"
    };

    /// <summary>
    /// Table name written to the audit and deleted-record entries; RestoreByKey switches on these
    /// exact strings, and records is not one of them.
    /// </summary>
    private string TableNameFor(ModuleKey module) => module switch
    {
        ModuleKey.Apartments => "apartments",
        ModuleKey.Residents => "residents",
        ModuleKey.Dues => "dues",
        ModuleKey.IncomeExpense or ModuleKey.Cash => "cash_movements",
        ModuleKey.Maintenance => "maintenance_requests",
        ModuleKey.Announcements => "announcements",
        ModuleKey.Meetings => "meetings",
        ModuleKey.Documents => "documents",
        ModuleKey.Users => "users",
        _ => "records"
    };

    /// <summary>
    /// Copies the current data file to a location the user picks.
    /// </summary>
    private void Backup_Click(object sender, RoutedEventArgs e)
    {
        if (!EnsureLicensedForAction()) return;
        var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "JSON yedek (*.json)|*.json", FileName = $"sellaria_yedek_{DateTime.Now:yyyyMMdd_HHmm}.json" };
        if (dialog.ShowDialog() != true) return;
        // Saving first makes the file on disk match memory before it is copied, and an existing
        // target is overwritten.
        SaveStore();
        File.Copy(_dataPath, dialog.FileName, true);
        MessageBox.Show("Yedek oluşturuldu.", AppName);
    }

    /// <summary>
    /// Ends the app without calling SaveStore; each action has already saved its own changes.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();

    /// <summary>
    /// Writes a text receipt for the selected due with its amount, paid amount and remainder.
    /// </summary>
    private void ExportReceipt(object sender, RoutedEventArgs e)
    {
        if (_activeGrid?.SelectedItem is not DueRecord due) return;
        var apartment = _store.Apartments.FirstOrDefault(x => x.Id == due.ApartmentId);
        var fileName = $"makbuz_{due.Id}.txt";
        // A missing apartment leaves both parts blank, so the line reads just a dash.
        SaveTextFile(fileName, $"SELLARIA MAKBUZ\n{Line()}\nDaire: {apartment?.Block}-{apartment?.ApartmentNo}\nDönem: {due.Period}\nTutar: {Money(due.Amount)}\nÖdenen: {Money(due.PaidAmount)}\nKalan: {Money(due.RemainingAmount)}\nTarih: {DateTime.Today:yyyy-MM-dd}");
    }

    /// <summary>
    /// Exports all debt rows, unfiltered, as semicolon-separated CSV.
    /// </summary>
    private void ExportDebtsCsv(object sender, RoutedEventArgs e)
    {
        var rows = new List<string> { "Daire;Kisi;Telefon;ToplamBorc;Odenen;Kalan;Durum" };
        // Amounts use the current culture's decimal mark, which the semicolon separator keeps
        // apart from the fields.
        rows.AddRange(DebtRows("").Select(x => $"{Csv(x.Apartment)};{Csv(x.Person)};{Csv(x.Phone)};{x.TotalDebt:0.00};{x.Paid:0.00};{x.Remaining:0.00};{Csv(x.Status)}"));
        SaveTextFile($"borclu_daireler_{DateTime.Now:yyyyMMdd}.csv", string.Join(Environment.NewLine, rows));
    }

    /// <summary>
    /// Saves the same eight-row summary the dashboard shows.
    /// </summary>
    private void ExportDebtStatement(object sender, RoutedEventArgs e)
    {
        SaveTextFile($"borc_dokumu_{DateTime.Now:yyyyMMdd}.txt", DebtorSummary());
    }

    /// <summary>
    /// Exports every audit entry in stored order; the before and after snapshots are left out.
    /// </summary>
    private void ExportAuditCsv(object sender, RoutedEventArgs e)
    {
        var rows = new List<string> { "Id;Tablo;KayitId;Islem;Kullanici;Tarih" };
        rows.AddRange(_store.AuditLogs.Select(x => $"{x.Id};{Csv(x.TableName)};{x.RecordId};{Csv(x.Action)};{Csv(x.User)};{Csv(x.At)}"));
        SaveTextFile($"audit_log_{DateTime.Now:yyyyMMdd}.csv", string.Join(Environment.NewLine, rows));
    }

    /// <summary>
    /// The key only changes the file name; the content is always ReportPreview.
    /// </summary>
    private void ExportReport(string key)
    {
        SaveTextFile($"sellaria_{key}_{DateTime.Now:yyyyMMdd}.txt", ReportPreview());
    }

    /// <summary>
    /// Asks for a target path with a suggested name; cancelling writes nothing.
    /// </summary>
    private void SaveTextFile(string fileName, string content)
    {
        var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Dosya (*.*)|*.*", FileName = fileName };
        if (dialog.ShowDialog() != true) return;
        // Encoding.UTF8 adds a byte order mark, which helps spreadsheet programs read Turkish
        // characters.
        File.WriteAllText(dialog.FileName, content, Encoding.UTF8);
        MessageBox.Show("Dosya oluşturuldu.", AppName);
    }

    /// <summary>
    /// Replaces separators and line breaks so each record stays on one line with a fixed number of
    /// fields; null becomes an empty string.
    /// </summary>
    private static string Csv(string value) => (value ?? "").Replace(";", ",").Replace("\r", " ").Replace("\n", " ");

    /// <summary>
    /// One form field definition; an empty Options array means a text box.
    /// </summary>
    private readonly record struct FieldDef(string Key, string Label, double Width, string[] Options);

    /// <summary>
    /// Base of all editable records. It carries the id, the soft-delete flag, a status and text
    /// timestamps, and is the type that SoftDeleteSelected, Touch and RestoreByKey work with.
    /// </summary>
    public class SoftRecord : IRecord
    {
        public int Id { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Defaults to Aktif, which SoftDeleteSelected turns into Silindi on delete and
        /// RestoreByKey turns back.
        /// </summary>
        public string Status { get; set; } = "Aktif";
        /// <summary>
        /// Stored as text; Touch fills it only when it is empty.
        /// </summary>
        public string CreatedAt { get; set; } = "";
        public string UpdatedAt { get; set; } = "";
        public string UpdatedBy { get; set; } = "";
    }

    /// <summary>
    /// Root object of the JSON data file; property names are the JSON keys, and a key missing from
    /// the file leaves its list empty.
    /// </summary>
    public sealed class ApartmanStore
    {
        public SiteSettings Settings { get; set; } = new();
        public List<Apartment> Apartments { get; set; } = new();
        public List<Resident> Residents { get; set; } = new();
        public List<DueRecord> Dues { get; set; } = new();
        public List<PaymentRecord> Payments { get; set; } = new();
        public List<CashMovement> CashMovements { get; set; } = new();
        public List<MaintenanceRequest> Maintenance { get; set; } = new();
        public List<Announcement> Announcements { get; set; } = new();
        public List<MeetingRecord> Meetings { get; set; } = new();
        public List<DocumentRecord> Documents { get; set; } = new();
        public List<AppUser> Users { get; set; } = new();
        public List<AuditLog> AuditLogs { get; set; } = new();
        public List<DeletedRecord> DeletedRecords { get; set; } = new();
    }

    /// <summary>
    /// The single building settings record edited by the Building view.
    /// </summary>
    public sealed class SiteSettings
    {
        public string SiteName { get; set; } = "SellaRia";
        public string Address { get; set; } = "";
        public int BlockCount { get; set; }
        public int FloorCount { get; set; }
        public int ApartmentCount { get; set; }
        public string ManagerName { get; set; } = "";
        public string ManagerPhone { get; set; } = "";
        public string TaxInfo { get; set; } = "";
        public string BankInfo { get; set; } = "";
        public string Iban { get; set; } = "";
        public string LogoPath { get; set; } = "";
        public string AuthorizedPerson { get; set; } = "";
        public string UpdatedAt { get; set; } = "";
    }

    /// <summary>
    /// One apartment; its Id is what dues, residents, maintenance and documents refer to through
    /// ApartmentId.
    /// </summary>
    public sealed class Apartment : SoftRecord
    {
        public string Block { get; set; } = "";
        public string Floor { get; set; } = "";
        public string ApartmentNo { get; set; } = "";
        public double SquareMeters { get; set; }
        public string ApartmentType { get; set; } = "";
        public string OwnerName { get; set; } = "";
        public string TenantName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Email { get; set; } = "";
        /// <summary>
        /// Amount that CreateMonthlyDues copies into each new due.
        /// </summary>
        public double MonthlyDues { get; set; }
    }

    /// <summary>
    /// One person living in or linked to an apartment.
    /// </summary>
    public sealed class Resident : SoftRecord
    {
        public string FullName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Email { get; set; } = "";
        public string NationalId { get; set; } = "";
        /// <summary>
        /// Plain id link to an Apartment; no check ensures that apartment exists.
        /// </summary>
        public int ApartmentId { get; set; }
        public string Role { get; set; } = "";
        public string VehiclePlate { get; set; } = "";
        public string MoveInDate { get; set; } = "";
        public string MoveOutDate { get; set; } = "";
        public string EmergencyContact { get; set; } = "";
        public string Notes { get; set; } = "";
    }

    /// <summary>
    /// One charge for an apartment and period, with the amount paid so far.
    /// </summary>
    public sealed class DueRecord : SoftRecord
    {
        public int ApartmentId { get; set; }
        public string Period { get; set; } = "";
        public double Amount { get; set; }
        public double PaidAmount { get; set; }
        /// <summary>
        /// Computed, never negative. For example, an amount of 500 with 600 paid gives 0. It
        /// appears as a grid column and in the JSON, but nothing is read back from it.
        /// </summary>
        public double RemainingAmount => Math.Max(0, Amount - PaidAmount);
        public string DueDate { get; set; } = "";
        public string PaymentDate { get; set; } = "";
        public string PaymentMethod { get; set; } = "";
        public string Description { get; set; } = "";
    }

    /// <summary>
    /// One collected payment, linked to its due by DueId and written by TakePayment.
    /// </summary>
    public sealed class PaymentRecord : SoftRecord
    {
        public int DueId { get; set; }
        public int ApartmentId { get; set; }
        public string Period { get; set; } = "";
        public double Amount { get; set; }
        public string Method { get; set; } = "";
        public string Date { get; set; } = "";
        public string Description { get; set; } = "";
    }

    /// <summary>
    /// One cash-book line; CashBalance adds Gelir and subtracts every other type.
    /// </summary>
    public sealed class CashMovement : SoftRecord
    {
        /// <summary>
        /// Defaults to Gelir, so a movement created without a type counts as income.
        /// </summary>
        public string Type { get; set; } = "Gelir";
        public string Category { get; set; } = "";
        public double Amount { get; set; }
        public string Method { get; set; } = "";
        public string Iban { get; set; } = "";
        public string DocumentPath { get; set; } = "";
        public string Date { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// Records the origin of the line; the values written include GelirGider, Kasa, Aidat,
        /// Bakım, Reverse and Legacy, and the income/expense view hides Kasa.
        /// </summary>
        public string Source { get; set; } = "";
    }

    /// <summary>
    /// One repair or fault report; a positive Cost is booked as an expense when it is completed.
    /// </summary>
    public sealed class MaintenanceRequest : SoftRecord
    {
        public string Subject { get; set; } = "";
        public string Reporter { get; set; } = "";
        public int ApartmentId { get; set; }
        public string Area { get; set; } = "";
        public string Priority { get; set; } = "";
        public string Vendor { get; set; } = "";
        public double Cost { get; set; }
        public string PhotoPath { get; set; } = "";
        public string Description { get; set; } = "";
    }

    public sealed class Announcement : SoftRecord
    {
        public string Type { get; set; } = "";
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public string Channel { get; set; } = "";
    }

    /// <summary>
    /// One meeting decision record; it is cancelled rather than deleted.
    /// </summary>
    public sealed class MeetingRecord : SoftRecord
    {
        public string MeetingDate { get; set; } = "";
        public string DecisionNo { get; set; } = "";
        public string Participants { get; set; } = "";
        public string Agenda { get; set; } = "";
        public string Decisions { get; set; } = "";
        public string VoteResult { get; set; } = "";
    }

    public sealed class DocumentRecord : SoftRecord
    {
        public int ApartmentId { get; set; }
        public string Category { get; set; } = "";
        public string Title { get; set; } = "";
        public string FilePath { get; set; } = "";
        public string RelatedRecord { get; set; } = "";
        public string Notes { get; set; } = "";
    }

    /// <summary>
    /// One application user entry; the record has no password or sign-in data.
    /// </summary>
    public sealed class AppUser : SoftRecord
    {
        public string FullName { get; set; } = "";
        public string Email { get; set; } = "";
        public string Role { get; set; } = "";
        public string Phone { get; set; } = "";
    }

    /// <summary>
    /// One change entry; Before and After hold compact JSON snapshots, or an empty string where
    /// there is no state.
    /// </summary>
    public sealed class AuditLog : IRecord
    {
        public int Id { get; set; }
        public string TableName { get; set; } = "";
        public int RecordId { get; set; }
        public string Action { get; set; } = "";
        public string User { get; set; } = "";
        public string At { get; set; } = "";
        public string Before { get; set; } = "";
        public string After { get; set; } = "";
    }

    /// <summary>
    /// Index entry for a soft-deleted record: the table and id locate it, and Snapshot holds its
    /// state before deletion.
    /// </summary>
    public sealed class DeletedRecord : IRecord
    {
        public int Id { get; set; }
        public string TableName { get; set; } = "";
        public int RecordId { get; set; }
        public string DeletedAt { get; set; } = "";
        public string DeletedBy { get; set; } = "";
        public string Snapshot { get; set; } = "";
    }

    /// <summary>
    /// Computed per-apartment debt summary for grids and exports; it is not stored.
    /// </summary>
    public sealed class DebtRow
    {
        public string Apartment { get; set; } = "";
        public string Person { get; set; } = "";
        public string Phone { get; set; } = "";
        public double TotalDebt { get; set; }
        public double Paid { get; set; }
        public double Remaining { get; set; }
        public string Status { get; set; } = "";
    }

    /// <summary>
    /// Identifies the screens; the values are only used in memory and never written to the data
    /// file.
    /// </summary>
    private enum ModuleKey
    {
        Dashboard, Building, Apartments, Residents, Dues, Debts, IncomeExpense, Cash, Maintenance, Announcements,
        Meetings, Documents, Reports, Users, Audit, License, Developer
    }

    /// <summary>
    /// Gives NextId a common Id to read across all stored collections.
    /// </summary>
    public interface IRecord { int Id { get; set; } }
}
