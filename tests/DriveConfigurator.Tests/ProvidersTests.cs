/*
 * Checks the cell-provider list kept by ThisAppCellProviders. A first Load gives the built-in
 * CellProviderTypes. Providers that are added, edited and deleted, each saved on its own, come
 * back from a later Load in the expected order with their ids. A second test compares the provider
 * file shipped beside the tests with the built-in list, and checks how ProviderViewModel maps a
 * type name to an icon file. The class is in the Program collection because it sets the static
 * Program.DirName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpLib;
using SharpLib.BackSide;
using Xunit;

namespace DriveConfigurator.Tests
{
    [Collection("Program")]
    public class ProvidersTests
    {
        [Fact]
        public void ProviderAddedEditedAndDeletedSurvivesSaveAndLoad()
        {
            Program.DirName = TestDirs.Make();
            ThisAppCellProviders.Load();
            // A first Load in this directory gives the built-in types, with the same names in the
            // same order.
            Assert.Equal(CellProviderTypes.List.Select(p => p.Name), ThisAppCellProviders.ProvidersColl.Select(p => p.Name));

            // As WindowProviders adds one: saved first, then put into the list
            CellProvider added = new CellProvider(ThisAppCellProviders.GetNextId(), "Свой", "provider.others.ico", "*102#", "user", "pw", "apn.local", "*111#");
            // The save is checked in the file itself before the in-memory list is changed.
            Assert.True(ThisAppCellProviders.ProviderConfigSave(added));
            Assert.Contains(CellProvidersFile.Load(), p => p.Name == "Свой");
            ThisAppCellProviders.ProvidersColl.Add(added);
            CellProvider edited = ThisAppCellProviders.ProvidersColl.First(p => p.Name == "Оператор 1");
            edited.Apn = "apn.changed";
            // An edit needs no re-adding: the object already in the list is changed and saved
            // again.
            ThisAppCellProviders.ProviderConfigSave(edited);
            ThisAppCellProviders.ProviderConfigDelete(ThisAppCellProviders.ProvidersColl.First(p => p.Name == "Оператор 2"));

            ThisAppCellProviders.Load();

            List<CellProvider> loaded = ThisAppCellProviders.ProvidersColl;
            // The deleted provider is gone, the built-in order is kept, and the added provider
            // comes last.
            Assert.Equal(new[] { "Не указан", "Оператор 1", "Оператор 3", "Другой", "Свой" }, loaded.Select(p => p.Name));
            Assert.Equal("apn.changed", loaded[1].Apn);
            CellProvider back = loaded.Last();
            // The added provider's id is one past the highest built-in id, and GetNextId after the
            // reload returns one past that.
            Assert.Equal(CellProviderTypes.List.Max(p => p.Id) + 1, back.Id);
            Assert.Equal(new[] { "provider.others.ico", "*102#", "user", "pw", "apn.local", "*111#" },
                new[] { back.IconFile, back.Ussd, back.Login, back.Pass, back.Apn, back.UssdSelfNumber });
            Assert.Equal(back.Id + 1, ThisAppCellProviders.GetNextId());
        }

        [Fact]
        public void ShippedFileHoldsTheKnownTypesAndNamesFindTheirIcons()
        {
            var shipped = (List<CellProvider>)Xmler.LoadSerialize(Path.Combine(AppContext.BaseDirectory, CellProvidersFile.FILE_NAME), typeof(List<CellProvider>));
            Assert.Equal(CellProviderTypes.List.Select(p => p.Name + p.IconFile + p.Apn), shipped.Select(p => p.Name + p.IconFile + p.Apn));

            // The window's icon column: a type name picks its icon, an unknown name keeps the last one
            ProviderViewModel pvm = new ProviderViewModel();
            // Before any name is set, the view model shows the none icon.
            Assert.Equal("provider.none.ico", pvm.ProvIcoFile);
            pvm.ProvIco = "Другой";
            Assert.Equal("provider.others.ico", pvm.ProvIcoFile);
            // An unknown name leaves the previous icon in place rather than going back to the none
            // icon.
            pvm.ProvIco = "Нет такого";
            Assert.Equal("provider.others.ico", pvm.ProvIcoFile);
        }
    }
}
