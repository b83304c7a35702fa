// The app's web list: cards of a list's items (or of an item relation field's items) from the app's own server (/api/items), native
// screens through /api/navigate. The app posts {Action, Data} messages to window.receiveMessage.
(function () {
  'use strict';
  var query = new URLSearchParams(location.search);
  var component = query.get('component') || 'ListPageView';
  var listId = query.get('listId');
  var isChildList = component === 'ChildListView';
  var isRelation = component === 'ItemRelationView';
  var parentItemLocalId = query.get('parentItemLocalId');
  var parentItemServerId = query.get('parentItemServerId');
  var state = { page: 0, hasMore: false, loading: false, search: '', fromServer: false, noResult: '', generation: 0 };
  var el = function (id) { return document.getElementById(id); };
  var searchBox = el('search'), items = el('items'), message = el('message'), more = el('more');

  function get(url) {
    return fetch(url).then(function (r) {
      if (!r.ok) { throw new Error(r.status + ' ' + url); }
      return r.json();
    });
  }

  // The app shows the error text for the code (FetchItems, ScanBarcode, NavigatingToItem, AdvancedFilter).
  function reportError(code, error) {
    if (window.console) { console.error(code, error); }
    fetch('/api/navigate/error-dialog', { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(code) });
  }

  function itemsUrl(page) {
    var q = new URLSearchParams({ page: page, search: state.search, fromServer: state.fromServer });
    if (isRelation) {
      return '/api/items/relation/' + encodeURIComponent(parentItemServerId) + '/' + encodeURIComponent(query.get('fieldId')) + '?' + q;
    }
    if (isChildList) {
      q.set('parentItemLocalId', parentItemLocalId || 0);
      q.set('parentItemServerId', parentItemServerId || 0);
      return '/api/items/child-list/' + encodeURIComponent(listId) + '?' + q;
    }
    return '/api/items/list/' + encodeURIComponent(listId) + '?' + q;
  }

  function card(item) {
    var div = document.createElement('div');
    div.className = 'card' + (item.IsSynchronized ? '' : ' unsynced');
    div.dataset.localId = item.LocalId;
    var title = document.createElement('h3');
    title.textContent = item.Title || '';
    div.appendChild(title);
    (item.Fields || []).forEach(function (field) {
      var row = document.createElement('div'), label = document.createElement('span'), value = document.createElement('span');
      row.className = 'field'; label.className = 'label'; value.className = 'value';
      label.textContent = field.Label || '';
      value.textContent = field.Value || '';
      row.appendChild(label); row.appendChild(value);
      div.appendChild(row);
    });
    div.addEventListener('click', function () {
      fetch('/api/navigate/item-details/' + item.ServerId + '/' + item.LocalId)
        .then(function (r) { if (!r.ok) { throw new Error(r.status); } })
        .catch(function (e) { reportError('NavigatingToItem', e); });
    });
    return div;
  }

  // Page 1 replaces the cards, later pages add to them; answers to an older search are dropped.
  function load(page) {
    var generation = page === 1 ? ++state.generation : state.generation;
    state.loading = true;
    return get(itemsUrl(page)).then(function (result) {
      if (generation !== state.generation) { return; }
      if (page === 1) { items.textContent = ''; window.scrollTo(0, 0); }
      result.Items.forEach(function (item) { items.appendChild(card(item)); });
      state.page = result.Page;
      state.hasMore = result.HasMore;
      el('filter').classList.toggle('active', !!result.IsFiltered);
      message.textContent = state.noResult;
      message.hidden = result.TotalCount > 0;
      more.hidden = !state.hasMore;
    }).catch(function (e) {
      reportError('FetchItems', e);
    }).then(function () {
      state.loading = false;
      loadMoreIfVisible();
    });
  }

  function loadMoreIfVisible() {
    if (state.hasMore && !state.loading && more.getBoundingClientRect().top < window.innerHeight + 200) {
      load(state.page + 1);
    }
  }

  function reloadCard(localId) {
    var old = items.querySelector('.card[data-local-id="' + localId + '"]');
    if (!old) { return; }
    get('/api/items/item/' + localId + '?listId=' + encodeURIComponent(isChildList ? 'list' + listId : listId))
      .then(function (item) { old.replaceWith(card(item)); })
      .catch(function (e) { reportError('FetchItems', e); });
  }

  window.receiveMessage = function (msg) {
    if (typeof msg === 'string') { try { msg = JSON.parse(msg); } catch (e) { return; } }
    if (!msg || !msg.Action) { return; }
    switch (msg.Action.toLowerCase()) {
      case 'refresh':
        state.fromServer = msg.Data === true || msg.Data === 'true';
        load(1);
        break;
      case 'itemsync':
        reloadCard(msg.Data);
        break;
      case 'network': // {IsConnected, Placeholder}, {ServerReachable, parent} from the relation view, or {Online, Message} from the list page
        var data = msg.Data || {};
        state.fromServer = !!(data.IsConnected || data.ServerReachable || data.Online);
        var placeholder = data.Placeholder || data.parent || data.Message;
        if (placeholder) { searchBox.placeholder = placeholder; }
        break;
      case 'parentitemsynced':
        parentItemServerId = msg.Data;
        load(1);
        break;
    }
  };
  window.addEventListener('message', function (e) { window.receiveMessage(e.data); });
  window.onAppMessage = window.receiveMessage; // HybridWebView posts here

  var searchTimer;
  searchBox.addEventListener('input', function () {
    clearTimeout(searchTimer);
    searchTimer = setTimeout(function () { state.search = searchBox.value.trim(); load(1); }, 400);
  });

  el('filter').hidden = isChildList || isRelation;
  el('filter').addEventListener('click', function () {
    get('/api/navigate/list/' + encodeURIComponent(listId) + '/collection-settings').then(function (response) {
      if (response && response.Data && response.Data !== 'None') { load(1); }
    }).catch(function (e) { reportError('AdvancedFilter', e); });
  });

  el('barcode').addEventListener('click', function () {
    get('/api/navigate/list/barcode-scan').then(function (response) {
      if (response && response.Data) {
        searchBox.value = response.Data;
        state.search = response.Data;
        load(1);
      }
    }).catch(function (e) { reportError('ScanBarcode', e); });
  });

  el('cni').hidden = !(isChildList && query.get('isCniButtonVisible') === 'true' && query.get('isInPopup') !== 'true');
  el('cni').addEventListener('click', function () {
    var q = new URLSearchParams({ parentListId: query.get('parentListId') || 0, parentItemId: parentItemLocalId || 0, childListName: query.get('listName') || '' });
    fetch('/api/navigate/child-list/' + encodeURIComponent(listId) + '/cni?' + q);
  });

  window.addEventListener('scroll', loadMoreIfVisible);

  // Texts and the data source first; the app's Refresh message may reload later.
  get('/api/navigate/getResources').then(function (resources) {
    searchBox.placeholder = resources.SearchPlaceholder || '';
    state.noResult = resources.NoSearchResultMessage || '';
    state.fromServer = !!resources.IsConnectionAvailable;
  }).catch(function () { }).then(function () {
    if (listId || isRelation) { load(1); }
  });
})();
