-- Esquema de RestObvaria para PostgreSQL 15.
-- Una función por cada procedimiento almacenado que llaman los repositorios: DataBaseFactory la
-- ejecuta por ODBC como {call NOMBRE(?, ...)}, es decir SELECT * FROM NOMBRE(...). Los argumentos
-- van en el orden en que el repositorio agrega sus parámetros, y cada columna devuelta lleva el
-- nombre y el tipo que su propiedad necesita (bigint = long, integer = int, numeric = decimal,
-- double precision = double, timestamp = DateTime, text = string, boolean = bool).
-- Las listas llegan como el XML de XmlSerializer (ArrayOfClase/Clase/Propiedad).

-- ---------------------------------------------------------------------------------------------
-- Tablas
-- ---------------------------------------------------------------------------------------------

CREATE TABLE cadena (
    icadena                 bigserial PRIMARY KEY,
    vdescripcion            varchar(200) NOT NULL,
    icorporacion            bigint,
    vdescripcioncorporacion varchar(200)
);

CREATE TABLE farmacia (
    ifarmacia           bigserial PRIMARY KEY,
    icadena             bigint NOT NULL REFERENCES cadena,
    vdescripcion        varchar(200) NOT NULL,
    vrif                varchar(20),
    vcodnena            varchar(20),
    vdireccion          varchar(300),
    vcorreo             varchar(100),
    vtelefono           varchar(50),
    vestado             varchar(100),
    vmunicipio          varchar(100),
    vciudad             varchar(100),
    vkey                varchar(100) NOT NULL UNIQUE,
    bfarmaciasuscriptor boolean NOT NULL DEFAULT false,
    dfecharegistro      timestamp NOT NULL DEFAULT now()
);

CREATE TABLE tasa (
    itasa          bigserial PRIMARY KEY,
    ntasa          numeric(18, 4) NOT NULL,
    dfecharegistro timestamp NOT NULL DEFAULT now()
);

CREATE TABLE formapago (
    ifarmacia      bigint NOT NULL REFERENCES farmacia,
    iformapago     bigint NOT NULL,
    dfecha         date,
    vnombre        varchar(100),
    nmonto         double precision,
    nmontodolar    double precision,
    icantidad      bigint,
    vnumerofactura varchar(50),
    dfecharegistro timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, iformapago, dfecha)
);

CREATE TABLE proveedor (
    ifarmacia      bigint NOT NULL REFERENCES farmacia,
    iproveedor     integer NOT NULL,
    vdescripcion   varchar(200),
    vrif           varchar(20),
    dfecharegistro timestamp NOT NULL DEFAULT now(),
    UNIQUE (ifarmacia, iproveedor)
);

-- Productos de cada cadena: uno por código de barras, agregados a medida que llega inventario.
CREATE TABLE producto (
    iproductocloud bigserial PRIMARY KEY,
    icadena        bigint NOT NULL REFERENCES cadena,
    vcodbarra      varchar(50) NOT NULL,
    UNIQUE (icadena, vcodbarra)
);

CREATE TABLE inventario (
    ifarmacia         bigint NOT NULL REFERENCES farmacia,
    dfecha            date,
    vcodbarra         varchar(50),
    vcodnena          varchar(50),
    vcodinterno       varchar(50),
    vdesprod          varchar(300),
    nprecio           numeric(18, 4),
    ncosto            numeric(18, 4),
    icantidad         bigint,
    vfabricante       varchar(200),
    vtipo             varchar(100),
    vprincipioactivo  varchar(300),
    vpresentacion     varchar(200),
    bdetallado        boolean,
    istockmin         integer,
    istockmax         integer,
    icantidadpa       integer,
    dfecharegistro    timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, vcodbarra)
);

CREATE TABLE inventarioproveedor (
    ifarmacia       bigint NOT NULL REFERENCES farmacia,
    iproveedorcloud bigint,
    dfecha          date,
    vcodbarra       varchar(50),
    vdescripcion    varchar(300),
    nprecio         numeric(18, 4),
    iexistencia     bigint,
    dfecharegistro  timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, vcodbarra)
);

CREATE TABLE ventaresumen (
    ifarmacia                    bigint NOT NULL REFERENCES farmacia,
    dfecha                       date,
    icantidadclientes            integer,
    icantidadfacturas            integer,
    icantidadunidades            integer,
    nmontoventa                  double precision,
    nmontocosto                  double precision,
    npromediomontofacturas       double precision,
    npromedioproductosfacturados double precision,
    npromediounidadesfacturadas  double precision,
    dfecharegistro               timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha)
);

CREATE TABLE ventaresumenproducto (
    ifarmacia         bigint NOT NULL REFERENCES farmacia,
    dfecha            timestamp,
    vcodbarra         varchar(50),
    vdesprod          varchar(300),
    nmontoventa       double precision,
    nmontocosto       double precision,
    icantidadunidades integer,
    dfecharegistro    timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, vcodbarra)
);

CREATE TABLE ventaresumenorigen (
    ifarmacia         bigint NOT NULL REFERENCES farmacia,
    dfecha            timestamp,
    vorigen           varchar(100),
    icantidadunidades integer,
    dfecharegistro    timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, vorigen)
);

CREATE TABLE ventaresumenpago (
    ifarmacia      bigint NOT NULL REFERENCES farmacia,
    dfecha         timestamp,
    vformapago     varchar(100),
    icantidadpagos integer,
    dfecharegistro timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, vformapago)
);

CREATE TABLE ventadetallada (
    ifarmacia        bigint NOT NULL REFERENCES farmacia,
    dfecha           date,
    vcodbarra        varchar(50),
    vcodnena         varchar(50),
    vdesprod         varchar(300),
    nprecio          numeric(18, 4),
    ncosto           numeric(18, 4),
    icantidad        integer,
    ifacturacliente  integer,
    icodigocliente   integer,
    vfabricante      varchar(200),
    vtipo            varchar(100),
    vprincipioactivo varchar(300),
    vpresentacion    varchar(200),
    vtipodocumento   varchar(50),
    vriffabricante   varchar(20),
    vcodinterno      varchar(50),
    dfecharegistro   timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, ifacturacliente, vcodbarra)
);

CREATE TABLE compraresumen (
    ifarmacia         bigint NOT NULL REFERENCES farmacia,
    dfecha            timestamp,
    vrif              varchar(20),
    vproveedor        varchar(200),
    vcodbarra         varchar(50),
    vproducto         varchar(300),
    nmontocompra      double precision,
    icantidadunidades integer,
    dfecharegistro    timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, vrif, vcodbarra)
);

CREATE TABLE compradetallada (
    ifarmacia        bigint NOT NULL REFERENCES farmacia,
    dfecha           date,
    vcodbarra        varchar(50),
    vcodnena         varchar(50),
    vdesprod         varchar(300),
    nprecio          numeric(18, 4),
    ncosto           numeric(18, 4),
    icantidad        integer,
    iproveedor       integer,
    vfactura         varchar(50),
    vfabricante      varchar(200),
    vtipo            varchar(100),
    vprincipioactivo varchar(300),
    vpresentacion    varchar(200),
    vriffabricante   varchar(20),
    vrifproveedor    varchar(20),
    vnombreproveedor varchar(200),
    vcodinterno      varchar(50),
    dfecharegistro   timestamp NOT NULL DEFAULT now(),
    UNIQUE NULLS NOT DISTINCT (ifarmacia, dfecha, vfactura, vcodbarra)
);

-- Pedidos de las aseguradoras, tal como los deja la API de seguros.
CREATE TABLE pedidos_seguro (
    isolicitud     bigserial PRIMARY KEY,
    nrosolicitud   varchar(50) NOT NULL,
    cedula         varchar(20),
    nomcliente     varchar(200),
    ifarmacia      bigint NOT NULL REFERENCES farmacia,
    iseguro        bigint,
    iestatus       integer NOT NULL DEFAULT 1,
    bsincronizado  boolean NOT NULL DEFAULT false,
    dfecharegistro timestamp NOT NULL DEFAULT now()
);

-- Transferencias que el cloud entrega a cada farmacia.
CREATE TABLE transferencia_pedidos_seguros (
    itransferencia  bigserial PRIMARY KEY,
    ifarmacia       bigint NOT NULL REFERENCES farmacia,
    vtabla          varchar(100) NOT NULL,
    xdatos          text NOT NULL,
    vtipo           varchar(50),
    bprocesado      boolean NOT NULL DEFAULT false,
    ifarmaciaorigen bigint,
    benviado        boolean NOT NULL DEFAULT false,
    dfechaenvio     timestamp,
    dfecharegistro  timestamp NOT NULL DEFAULT now()
);

-- Respuestas de las farmacias a los pedidos de seguros.
CREATE TABLE respuesta_pedidos_farmacias (
    ifarmacia       bigint NOT NULL REFERENCES farmacia,
    itransferencia  bigint NOT NULL,
    vtabla          varchar(100),
    xdatos          text,
    vtipo           varchar(50),
    ifarmaciaorigen bigint,
    bprocesado      boolean NOT NULL DEFAULT false,
    dfecharegistro  timestamp NOT NULL DEFAULT now(),
    UNIQUE (ifarmacia, itransferencia)
);

CREATE TABLE transferencia_comparamejor (
    ifarmacia       bigint NOT NULL REFERENCES farmacia,
    itransferencia  bigint NOT NULL,
    vtabla          varchar(100),
    xdatos          text,
    vtipo           varchar(50),
    ifarmaciaorigen bigint,
    dfecharegistro  timestamp NOT NULL DEFAULT now(),
    UNIQUE (ifarmacia, itransferencia)
);

-- Integración con el aliado: sus claves y sus carpetas de exportación (VURLFILE termina en separador).
CREATE TABLE claveatenas (
    vclave varchar(200) PRIMARY KEY
);

CREATE TABLE integracion (
    vnombre_archivo varchar(100) PRIMARY KEY,
    host            varchar(200) NOT NULL,
    username        varchar(100) NOT NULL,
    password        varchar(200) NOT NULL,
    vurlfile        varchar(500) NOT NULL,
    dfecha_desde    varchar(30),
    dfecha_hasta    varchar(30),
    dfechaenvio     timestamp
);

-- ---------------------------------------------------------------------------------------------
-- Farmacia
-- ---------------------------------------------------------------------------------------------

CREATE FUNCTION usp_cld_confarmacia(p_vkey text)
RETURNS TABLE (ifarmacia bigint) LANGUAGE sql STABLE AS $$
    SELECT f.ifarmacia FROM farmacia f WHERE f.vkey = p_vkey;
$$;

CREATE FUNCTION usp_cld_chequearkey(p_ifarmacia bigint, p_key text)
RETURNS TABLE (ifarmacia bigint, vkey text) LANGUAGE sql STABLE AS $$
    SELECT f.ifarmacia, f.vkey::text FROM farmacia f WHERE f.ifarmacia = p_ifarmacia AND f.vkey = p_key;
$$;

CREATE FUNCTION usp_cld_condetallefarmacia(p_ifarmacia bigint)
RETURNS TABLE (ifarmacia bigint, vdescripcion text, vrif text, vdireccion text, vcorreo text,
               vtelefono text, dfecharegistro timestamp, icadena bigint)
LANGUAGE sql STABLE AS $$
    SELECT f.ifarmacia, f.vdescripcion, f.vrif, f.vdireccion, f.vcorreo, f.vtelefono, f.dfecharegistro, f.icadena
    FROM farmacia f WHERE f.ifarmacia = p_ifarmacia;
$$;

CREATE FUNCTION usp_cld_contasa()
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT t.ntasa FROM tasa t ORDER BY t.dfecharegistro DESC, t.itasa DESC LIMIT 1;
$$;

CREATE FUNCTION usp_cld_confarmaciascadena(p_icadena bigint)
RETURNS TABLE (ifarmacia bigint, vdescripcion text, vrif text, vcodnena text, vdireccion text, vcorreo text,
               vtelefono text, dfecharegistro timestamp, icadena bigint, vdescripcioncadena text,
               icorporacion bigint, vdescripcioncorporacion text, vestado text, vciudad text,
               bfarmaciasuscriptor boolean)
LANGUAGE sql STABLE AS $$
    SELECT f.ifarmacia, f.vdescripcion, f.vrif, f.vcodnena, f.vdireccion, f.vcorreo, f.vtelefono, f.dfecharegistro,
           c.icadena, c.vdescripcion, c.icorporacion, c.vdescripcioncorporacion, f.vestado, f.vciudad,
           f.bfarmaciasuscriptor
    FROM farmacia f JOIN cadena c ON c.icadena = f.icadena
    WHERE f.icadena = p_icadena
    ORDER BY f.ifarmacia;
$$;

CREATE FUNCTION usp_cld_conultfechas(p_ifarmacia bigint)
RETURNS TABLE (ultsincompraresumen text, ultsincompradet text, ultsinventaresumen text, ultsinventadet text,
               ultsininventario text, ultsininventarioproveedor text, ultsinventaresumenprod text,
               ultsinventaresumenpago text, ultsinventaresumenorigen text, ultsinformapago text)
LANGUAGE sql STABLE AS $$
    SELECT (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM compraresumen WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM compradetallada WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM ventaresumen WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM ventadetallada WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM inventario WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM inventarioproveedor WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM ventaresumenproducto WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM ventaresumenpago WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM ventaresumenorigen WHERE ifarmacia = p_ifarmacia),
           (SELECT to_char(max(dfecharegistro), 'YYYY-MM-DD HH24:MI:SS') FROM formapago WHERE ifarmacia = p_ifarmacia);
$$;

CREATE FUNCTION usp_cld_incformapago(p_ifarmacia bigint, p_xmlformapago text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO formapago (ifarmacia, iformapago, dfecha, vnombre, nmonto, nmontodolar, icantidad, vnumerofactura)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfFormaPago/FormaPago' PASSING XMLPARSE(DOCUMENT p_xmlformapago)
        COLUMNS iformapago bigint PATH 'IFormaPago', dfecha date PATH 'Fecha', vnombre text PATH 'Nombre',
                nmonto double precision PATH 'monto', nmontodolar double precision PATH 'montoDolar',
                icantidad bigint PATH 'Cantidad', vnumerofactura text PATH 'NumeroFactura') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_actfarmacia(p_ifarmacia bigint, p_bfarmaciasuscriptor boolean)
RETURNS integer LANGUAGE plpgsql AS $$
BEGIN
    UPDATE farmacia SET bfarmaciasuscriptor = p_bfarmaciasuscriptor WHERE ifarmacia = p_ifarmacia;
    RETURN CASE WHEN FOUND THEN 1 ELSE 0 END;
END $$;

-- ---------------------------------------------------------------------------------------------
-- Proveedores e inventario
-- ---------------------------------------------------------------------------------------------

CREATE FUNCTION usp_cld_conproveedor(p_ifarmacia bigint)
RETURNS TABLE (ifarmacia bigint, iproveedor integer, vdescripcion text) LANGUAGE sql STABLE AS $$
    SELECT p.ifarmacia, p.iproveedor, p.vdescripcion FROM proveedor p WHERE p.ifarmacia = p_ifarmacia ORDER BY p.iproveedor;
$$;

CREATE FUNCTION usp_cld_incproveedor(p_ifarmacia bigint, p_xmlproveedor text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO proveedor (ifarmacia, iproveedor, vdescripcion, vrif)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfProveedor/Proveedor' PASSING XMLPARSE(DOCUMENT p_xmlproveedor)
        COLUMNS iproveedor integer PATH 'IdProveedor', vdescripcion text PATH 'Nombre', vrif text PATH 'Rif') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_incinventario(p_ifarmacia bigint, p_xmlinventario text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    WITH nuevas AS (
    INSERT INTO inventario (ifarmacia, dfecha, vcodbarra, vcodnena, vcodinterno, vdesprod, nprecio, ncosto, icantidad,
                            vfabricante, vtipo, vprincipioactivo, vpresentacion, bdetallado, istockmin, istockmax, icantidadpa)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfInventario/Inventario' PASSING XMLPARSE(DOCUMENT p_xmlinventario)
        COLUMNS dfecha date PATH 'Fecha', vcodbarra text PATH 'CodigoBarra', vcodnena text PATH 'CodigoNena',
                vcodinterno text PATH 'CodigoInterno', vdesprod text PATH 'Descripcion', nprecio numeric PATH 'Precio',
                ncosto numeric PATH 'Costo', icantidad bigint PATH 'Cantidad', vfabricante text PATH 'Fabricante',
                vtipo text PATH 'Tipo', vprincipioactivo text PATH 'PrincipioActivo', vpresentacion text PATH 'Presentacion',
                bdetallado boolean PATH 'BDetallado', istockmin integer PATH 'Stockmin', istockmax integer PATH 'Stockmax',
                icantidadpa integer PATH 'CantidadPA') x
    RETURNING vcodbarra),
    productos AS (
    INSERT INTO producto (icadena, vcodbarra)
    SELECT DISTINCT f.icadena, i.vcodbarra FROM nuevas i JOIN farmacia f ON f.ifarmacia = p_ifarmacia
    WHERE i.vcodbarra IS NOT NULL
    ON CONFLICT DO NOTHING)
    SELECT count(*) INTO n FROM nuevas;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_coninventario(p_ifarmacia bigint, p_fecha text)
RETURNS TABLE (ifarmacia bigint, dfecha text, vcodbarra text, vcodnena text, vdesprod text, nprecio numeric,
               ncosto numeric, icantidad bigint, dfecharegistro timestamp)
LANGUAGE sql STABLE AS $$
    SELECT i.ifarmacia, to_char(i.dfecha, 'YYYY-MM-DD'), i.vcodbarra, i.vcodnena, i.vdesprod, i.nprecio, i.ncosto,
           i.icantidad, i.dfecharegistro
    FROM inventario i WHERE i.ifarmacia = p_ifarmacia AND i.dfecha = p_fecha::date
    ORDER BY i.vcodbarra;
$$;

-- IVENTAS1, IVENTAS2 e IVENTAS3: unidades vendidas del código en el mes anterior al actual, en el
-- de dos meses atrás y en el de tres; NPROMVENTAS su promedio.
CREATE FUNCTION usp_cld_coninventariocadena(p_ifarmacia bigint, p_icadena bigint, p_fechadesde text)
RETURNS TABLE (ifarmacia bigint, vdescripcion text, iproductocloud bigint, vcodbarra text, icantidad bigint,
               ncosto numeric, nprecio numeric, bdetallado boolean, dfecharegistro timestamp, istockmin integer,
               istockmax integer, icantidadpa integer, iventas1 integer, iventas2 integer, iventas3 integer,
               npromventas numeric)
LANGUAGE sql STABLE AS $$
    SELECT i.ifarmacia, f.vdescripcion, p.iproductocloud, i.vcodbarra, i.icantidad, i.ncosto, i.nprecio, i.bdetallado,
           i.dfecharegistro, i.istockmin, i.istockmax, i.icantidadpa, v.iventas1, v.iventas2, v.iventas3,
           round((v.iventas1 + v.iventas2 + v.iventas3) / 3.0, 2)
    FROM inventario i
    JOIN farmacia f ON f.ifarmacia = i.ifarmacia
    LEFT JOIN producto p ON p.icadena = f.icadena AND p.vcodbarra = i.vcodbarra
    CROSS JOIN LATERAL (
        SELECT coalesce(sum(d.icantidad) FILTER (WHERE date_trunc('month', d.dfecha) = date_trunc('month', current_date) - interval '1 month'), 0)::integer AS iventas1,
               coalesce(sum(d.icantidad) FILTER (WHERE date_trunc('month', d.dfecha) = date_trunc('month', current_date) - interval '2 months'), 0)::integer AS iventas2,
               coalesce(sum(d.icantidad) FILTER (WHERE date_trunc('month', d.dfecha) = date_trunc('month', current_date) - interval '3 months'), 0)::integer AS iventas3
        FROM ventadetallada d WHERE d.ifarmacia = i.ifarmacia AND d.vcodbarra = i.vcodbarra) v
    WHERE f.icadena = p_icadena AND i.dfecharegistro >= p_fechadesde::timestamp
    ORDER BY i.ifarmacia, i.vcodbarra;
$$;

CREATE FUNCTION usp_cld_incinventarioproveedor(p_ifarmacia bigint, p_xmlinventarioproveedor text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO inventarioproveedor (ifarmacia, iproveedorcloud, dfecha, vcodbarra, vdescripcion, nprecio, iexistencia)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfInventarioProveedor/InventarioProveedor' PASSING XMLPARSE(DOCUMENT p_xmlinventarioproveedor)
        COLUMNS iproveedorcloud bigint PATH 'IProveedorCloud', dfecha date PATH 'Fecha', vcodbarra text PATH 'CodigoBarra',
                vdescripcion text PATH 'Descripcion', nprecio numeric PATH 'Precio', iexistencia bigint PATH 'Existencia') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_coninventarioproveedor(p_ifarmacia bigint, p_fecha text)
RETURNS TABLE (iproveedorcloud bigint, ifarmacia bigint, dfecha text, nvcodigobarra text, nvnombre text, nprecio numeric,
               iexistencia bigint, dfecharegistro timestamp)
LANGUAGE sql STABLE AS $$
    SELECT i.iproveedorcloud, i.ifarmacia, to_char(i.dfecha, 'YYYY-MM-DD'), i.vcodbarra, i.vdescripcion, i.nprecio,
           i.iexistencia, i.dfecharegistro
    FROM inventarioproveedor i WHERE i.ifarmacia = p_ifarmacia AND i.dfecha = p_fecha::date
    ORDER BY i.vcodbarra;
$$;

-- ---------------------------------------------------------------------------------------------
-- Ventas y compras
-- ---------------------------------------------------------------------------------------------

CREATE FUNCTION usp_cld_incventaresumen(p_ifarmacia bigint, p_xmlventaresumen text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO ventaresumen (ifarmacia, dfecha, icantidadclientes, icantidadfacturas, icantidadunidades, nmontoventa,
                              nmontocosto, npromediomontofacturas, npromedioproductosfacturados, npromediounidadesfacturadas)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfVentaResumen/VentaResumen' PASSING XMLPARSE(DOCUMENT p_xmlventaresumen)
        COLUMNS dfecha date PATH 'Fecha', icantidadclientes integer PATH 'CantidadClientes',
                icantidadfacturas integer PATH 'CantidadFacturas', icantidadunidades integer PATH 'CantidadUnidades',
                nmontoventa double precision PATH 'MontoVenta', nmontocosto double precision PATH 'MontoCosto',
                npromediomontofacturas double precision PATH 'PromedioMontoFacturas',
                npromedioproductosfacturados double precision PATH 'PromedioProductosFacturados',
                npromediounidadesfacturadas double precision PATH 'PromedioUnidadesFacturadas') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_incventaresumenproducto(p_ifarmacia bigint, p_xmlventaresumenprod text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO ventaresumenproducto (ifarmacia, dfecha, vcodbarra, vdesprod, nmontoventa, nmontocosto, icantidadunidades)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfVentaResumenProducto/VentaResumenProducto' PASSING XMLPARSE(DOCUMENT p_xmlventaresumenprod)
        COLUMNS dfecha timestamp PATH 'Fecha', vcodbarra text PATH 'CodigoBarra', vdesprod text PATH 'DescripcionProducto',
                nmontoventa double precision PATH 'MontoVenta', nmontocosto double precision PATH 'MontoCosto',
                icantidadunidades integer PATH 'CantidadUnidades') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_incventaresumenorigen(p_ifarmacia bigint, p_xmlventaresumenorigen text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO ventaresumenorigen (ifarmacia, dfecha, vorigen, icantidadunidades)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfVentaResumenOrigen/VentaResumenOrigen' PASSING XMLPARSE(DOCUMENT p_xmlventaresumenorigen)
        COLUMNS dfecha timestamp PATH 'Fecha', vorigen text PATH 'Origen', icantidadunidades integer PATH 'CantidadUnidades') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_incventaresumenpago(p_ifarmacia bigint, p_xmlventaresumenpago text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO ventaresumenpago (ifarmacia, dfecha, vformapago, icantidadpagos)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfVentaResumenPago/VentaResumenPago' PASSING XMLPARSE(DOCUMENT p_xmlventaresumenpago)
        COLUMNS dfecha timestamp PATH 'Fecha', vformapago text PATH 'FormaPago', icantidadpagos integer PATH 'CantidadPagos') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_incventadet(p_ifarmacia bigint, p_xmlventadet text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO ventadetallada (ifarmacia, dfecha, vcodbarra, vcodnena, vdesprod, nprecio, ncosto, icantidad, ifacturacliente,
                                icodigocliente, vfabricante, vtipo, vprincipioactivo, vpresentacion, vtipodocumento,
                                vriffabricante, vcodinterno)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfVentaDetallada/VentaDetallada' PASSING XMLPARSE(DOCUMENT p_xmlventadet)
        COLUMNS dfecha date PATH 'Fecha', vcodbarra text PATH 'CodigoBarra', vcodnena text PATH 'CodigoNena',
                vdesprod text PATH 'Descripcion', nprecio numeric PATH 'Precio', ncosto numeric PATH 'Costo',
                icantidad integer PATH 'Cantidad', ifacturacliente integer PATH 'FacturaCliente',
                icodigocliente integer PATH 'CodigoCliente', vfabricante text PATH 'Fabricante', vtipo text PATH 'Tipo',
                vprincipioactivo text PATH 'PrincipioActivo', vpresentacion text PATH 'Presentacion',
                vtipodocumento text PATH 'TipoDocumento', vriffabricante text PATH 'RifFabricante',
                vcodinterno text PATH 'CodigoInterno') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_conventadet(p_ifarmacia bigint, p_fecha text)
RETURNS TABLE (ifarmacia bigint, dfecha text, vcodbarra text, vcodnena text, vdesprod text, nprecio numeric,
               ncosto numeric, icantidad integer, dfecharegistro timestamp)
LANGUAGE sql STABLE AS $$
    SELECT v.ifarmacia, to_char(v.dfecha, 'YYYY-MM-DD'), v.vcodbarra, v.vcodnena, v.vdesprod, v.nprecio, v.ncosto,
           v.icantidad, v.dfecharegistro
    FROM ventadetallada v WHERE v.ifarmacia = p_ifarmacia AND v.dfecha = p_fecha::date
    ORDER BY v.ifacturacliente, v.vcodbarra;
$$;

CREATE FUNCTION usp_cld_conventadet_mes(p_ifarmacia bigint, p_mes integer)
RETURNS TABLE (ifarmacia bigint, dfecha text, vcodbarra text, vcodnena text, vdesprod text, nprecio numeric,
               ncosto numeric, icantidad integer, dfecharegistro timestamp)
LANGUAGE sql STABLE AS $$
    SELECT v.ifarmacia, to_char(v.dfecha, 'YYYY-MM-DD'), v.vcodbarra, v.vcodnena, v.vdesprod, v.nprecio, v.ncosto,
           v.icantidad, v.dfecharegistro
    FROM ventadetallada v
    WHERE v.ifarmacia = p_ifarmacia AND extract(month FROM v.dfecha) = p_mes
      AND extract(year FROM v.dfecha) = extract(year FROM current_date)
    ORDER BY v.dfecha, v.ifacturacliente, v.vcodbarra;
$$;

CREATE FUNCTION usp_cld_inccompraresumen(p_ifarmacia bigint, p_xmlcompraresumen text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO compraresumen (ifarmacia, dfecha, vrif, vproveedor, vcodbarra, vproducto, nmontocompra, icantidadunidades)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfCompraResumen/CompraResumen' PASSING XMLPARSE(DOCUMENT p_xmlcompraresumen)
        COLUMNS dfecha timestamp PATH 'Fecha', vrif text PATH 'Rif', vproveedor text PATH 'Proveedor',
                vcodbarra text PATH 'CodigoBarra', vproducto text PATH 'Producto',
                nmontocompra double precision PATH 'MontoCompra', icantidadunidades integer PATH 'CantidadUnidades') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_inccompradet(p_ifarmacia bigint, p_xmlcompradet text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO compradetallada (ifarmacia, dfecha, vcodbarra, vcodnena, vdesprod, nprecio, ncosto, icantidad, iproveedor,
                                 vfactura, vfabricante, vtipo, vprincipioactivo, vpresentacion, vriffabricante,
                                 vrifproveedor, vnombreproveedor, vcodinterno)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfCompraDetallada/CompraDetallada' PASSING XMLPARSE(DOCUMENT p_xmlcompradet)
        COLUMNS dfecha date PATH 'Fecha', vcodbarra text PATH 'CodigoBarra', vcodnena text PATH 'CodigoNena',
                vdesprod text PATH 'Descripcion', nprecio numeric PATH 'Precio', ncosto numeric PATH 'Costo',
                icantidad integer PATH 'Cantidad', iproveedor integer PATH 'IdProveedor', vfactura text PATH 'Factura',
                vfabricante text PATH 'Fabricante', vtipo text PATH 'Tipo', vprincipioactivo text PATH 'PrincipioActivo',
                vpresentacion text PATH 'Presentacion', vriffabricante text PATH 'RifFabricante',
                vrifproveedor text PATH 'RifProveedor', vnombreproveedor text PATH 'NombreProveedor',
                vcodinterno text PATH 'CodigoInterno') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_concompradet(p_ifarmacia bigint, p_fecha text)
RETURNS TABLE (ifarmacia bigint, dfecha text, vcodbarra text, vcodnena text, vdesprod text, nprecio numeric,
               ncosto numeric, icantidad integer, iproveedor integer, dfecharegistro timestamp)
LANGUAGE sql STABLE AS $$
    SELECT c.ifarmacia, to_char(c.dfecha, 'YYYY-MM-DD'), c.vcodbarra, c.vcodnena, c.vdesprod, c.nprecio, c.ncosto,
           c.icantidad, c.iproveedor, c.dfecharegistro
    FROM compradetallada c WHERE c.ifarmacia = p_ifarmacia AND c.dfecha = p_fecha::date
    ORDER BY c.vfactura, c.vcodbarra;
$$;

CREATE FUNCTION usp_cld_concompradet_mes(p_ifarmacia bigint, p_mes integer)
RETURNS TABLE (ifarmacia bigint, dfecha text, vcodbarra text, vcodnena text, vdesprod text, nprecio numeric,
               ncosto numeric, icantidad integer, iproveedor integer, dfecharegistro timestamp)
LANGUAGE sql STABLE AS $$
    SELECT c.ifarmacia, to_char(c.dfecha, 'YYYY-MM-DD'), c.vcodbarra, c.vcodnena, c.vdesprod, c.nprecio, c.ncosto,
           c.icantidad, c.iproveedor, c.dfecharegistro
    FROM compradetallada c
    WHERE c.ifarmacia = p_ifarmacia AND extract(month FROM c.dfecha) = p_mes
      AND extract(year FROM c.dfecha) = extract(year FROM current_date)
    ORDER BY c.dfecha, c.vfactura, c.vcodbarra;
$$;

-- ---------------------------------------------------------------------------------------------
-- Pedidos de seguros y transferencias
-- ---------------------------------------------------------------------------------------------

-- Convierte cada pedido aún no entregado en una transferencia para su farmacia. No devuelve filas.
CREATE FUNCTION usp_cld_inctransferencias_pedidos_segurosxfarmacias()
RETURNS SETOF integer LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO transferencia_pedidos_seguros (ifarmacia, vtabla, xdatos, vtipo)
    SELECT p.ifarmacia, 'PEDIDOS_SEGUROS',
           xmlelement(name "PEDIDOCAB", xmlforest(p.nrosolicitud AS "NROSOLICITUD", p.cedula AS "CEDULA",
                      p.nomcliente AS "NOMCLIENTE", p.ifarmacia AS "IFARMACIA", p.iseguro AS "ISEGURO",
                      p.iestatus AS "IESTATUS"))::text,
           'I'
    FROM pedidos_seguro p WHERE NOT p.bsincronizado ORDER BY p.isolicitud;
    UPDATE pedidos_seguro SET bsincronizado = true WHERE NOT bsincronizado;
    RETURN;
END $$;

CREATE FUNCTION usp_cld_contransferencias_pedidos_seguros(p_ifarmacia bigint)
RETURNS TABLE (itransferencia bigint, vtabla text, xdatos text, vtipo text, bprocesado boolean, ifarmaciaorigen bigint)
LANGUAGE sql STABLE AS $$
    SELECT t.itransferencia, t.vtabla, t.xdatos, t.vtipo, t.bprocesado, t.ifarmaciaorigen
    FROM transferencia_pedidos_seguros t WHERE t.ifarmacia = p_ifarmacia AND NOT t.benviado
    ORDER BY t.itransferencia;
$$;

CREATE FUNCTION usp_cld_auditarenviotransferenciacloud_pedidos_seguros(p_ifarmacia bigint, p_xmltransferencias text)
RETURNS integer LANGUAGE plpgsql AS $$
BEGIN
    UPDATE transferencia_pedidos_seguros t SET benviado = true, dfechaenvio = now()
    FROM XMLTABLE('/ArrayOfTransferenciaCloud/TransferenciaCloud' PASSING XMLPARSE(DOCUMENT p_xmltransferencias)
        COLUMNS itransferencia bigint PATH 'ITransferencia') x
    WHERE t.ifarmacia = p_ifarmacia AND t.itransferencia = x.itransferencia;
    RETURN 1;
END $$;

-- Guarda las respuestas de la farmacia: cada xmlDatos es un PEDIDOCAB con su NROSOLICITUD y su IESTATUS nuevo.
CREATE FUNCTION usp_cld_inc_pedidos_farmaciasxcloud(p_ifarmacia bigint, p_xmltransferencias text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO respuesta_pedidos_farmacias (ifarmacia, itransferencia, vtabla, xdatos, vtipo, ifarmaciaorigen)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfTransferenciaCloud/TransferenciaCloud' PASSING XMLPARSE(DOCUMENT p_xmltransferencias)
        COLUMNS itransferencia bigint PATH 'ITransferencia', vtabla text PATH 'Tabla', xdatos text PATH 'xmlDatos',
                vtipo text PATH 'Tipo', ifarmaciaorigen bigint PATH 'IFarmaciaOrigen') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

CREATE FUNCTION usp_cld_act_procesar_pedidos_farmaciasxcloud()
RETURNS integer LANGUAGE plpgsql AS $$
BEGIN
    UPDATE pedidos_seguro p SET iestatus = r.iestatus
    FROM (SELECT rp.ifarmacia, x.nrosolicitud, x.iestatus
          FROM respuesta_pedidos_farmacias rp,
               XMLTABLE('/PEDIDOCAB' PASSING XMLPARSE(DOCUMENT rp.xdatos)
                   COLUMNS nrosolicitud text PATH 'NROSOLICITUD', iestatus integer PATH 'IESTATUS') x
          WHERE NOT rp.bprocesado) r
    WHERE p.ifarmacia = r.ifarmacia AND p.nrosolicitud = r.nrosolicitud;
    UPDATE respuesta_pedidos_farmacias SET bprocesado = true WHERE NOT bprocesado;
    RETURN 1;
END $$;

CREATE FUNCTION usp_cld_inctransferenciacloud_comparamejor(p_ifarmacia bigint, p_xmltransferenciacloud text)
RETURNS integer LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    INSERT INTO transferencia_comparamejor (ifarmacia, itransferencia, vtabla, xdatos, vtipo, ifarmaciaorigen)
    SELECT p_ifarmacia, x.* FROM XMLTABLE('/ArrayOfTransferenciaCloud/TransferenciaCloud' PASSING XMLPARSE(DOCUMENT p_xmltransferenciacloud)
        COLUMNS itransferencia bigint PATH 'ITransferencia', vtabla text PATH 'Tabla', xdatos text PATH 'xmlDatos',
                vtipo text PATH 'Tipo', ifarmaciaorigen bigint PATH 'IFarmaciaOrigen') x;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN CASE WHEN n > 0 THEN 1 ELSE 0 END;
EXCEPTION WHEN unique_violation THEN
    RETURN 0;
END $$;

-- ---------------------------------------------------------------------------------------------
-- Integración con Atenas
-- ---------------------------------------------------------------------------------------------

CREATE FUNCTION usp_cld_verificarclaveatenas(p_vclave text)
RETURNS TABLE (vclave text) LANGUAGE sql STABLE AS $$
    SELECT c.vclave FROM claveatenas c WHERE c.vclave = p_vclave;
$$;

CREATE FUNCTION usp_con_maecadena_atenas()
RETURNS TABLE (codcadena bigint, nomcadena text) LANGUAGE sql STABLE AS $$
    SELECT c.icadena, c.vdescripcion FROM cadena c ORDER BY c.icadena;
$$;

CREATE FUNCTION usp_con_maefarmacia_atenas()
RETURNS TABLE (codfarmacia bigint, nomfarmacia text, estado text, municipio text, ciudad text, direccion text, rif_farm text)
LANGUAGE sql STABLE AS $$
    SELECT f.ifarmacia, f.vdescripcion, f.vestado, f.vmunicipio, f.vciudad, f.vdireccion, f.vrif FROM farmacia f ORDER BY f.ifarmacia;
$$;

CREATE FUNCTION usp_con_maeproducto_atenas()
RETURNS TABLE (codigo text, nombre text, codbarra text) LANGUAGE sql STABLE AS $$
    SELECT DISTINCT ON (i.vcodbarra) i.vcodinterno, i.vdesprod, i.vcodbarra
    FROM inventario i WHERE i.vcodbarra IS NOT NULL
    ORDER BY i.vcodbarra, i.dfecharegistro DESC;
$$;

CREATE FUNCTION usp_con_ventadetallada_atenas()
RETURNS TABLE (codfarmacia bigint, codinterno text, codbarra text, desprod text, cantidad integer, montoprecio numeric,
               desctipo text, codcadena bigint)
LANGUAGE sql STABLE AS $$
    SELECT v.ifarmacia, v.vcodinterno, v.vcodbarra, v.vdesprod, v.icantidad, v.nprecio * v.icantidad, v.vtipo, f.icadena
    FROM ventadetallada v JOIN farmacia f ON f.ifarmacia = v.ifarmacia
    ORDER BY v.ifarmacia, v.dfecha, v.ifacturacliente, v.vcodbarra;
$$;

CREATE FUNCTION usp_cld_conurlintegracion()
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT i.vurlfile FROM integracion i ORDER BY i.vnombre_archivo LIMIT 1;
$$;

CREATE FUNCTION usp_cld_confechasintegracion()
RETURNS text LANGUAGE sql STABLE AS $$
    SELECT concat_ws(' - ', i.dfecha_desde, i.dfecha_hasta) FROM integracion i ORDER BY i.vnombre_archivo LIMIT 1;
$$;

CREATE FUNCTION usp_cld_condatosintegracion(p_vnombre_archivo text)
RETURNS TABLE (vnombre_archivo text, host text, username text, password text, vurlfile text, dfecha_desde text, dfecha_hasta text)
LANGUAGE sql STABLE AS $$
    SELECT i.vnombre_archivo, i.host, i.username, i.password, i.vurlfile, i.dfecha_desde, i.dfecha_hasta
    FROM integracion i WHERE i.vnombre_archivo = p_vnombre_archivo;
$$;

CREATE FUNCTION usp_cld_auditarenvioarchivos(p_vnombre_archivo text)
RETURNS integer LANGUAGE plpgsql AS $$
BEGIN
    UPDATE integracion SET dfechaenvio = now() WHERE vnombre_archivo = p_vnombre_archivo;
    RETURN 1;
END $$;
