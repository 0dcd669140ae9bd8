create table t_des (id integer primary key autoincrement, name text, code text, postcode_expression text, phone_expression text,
  memo text, create_user text, create_date text, modify_user text, modify_date text, status integer default 1, region text, alias text);
create table t_des_postcode (id integer primary key autoincrement, des_id integer, postcode text, type integer);
create table t_des_alias (id integer primary key autoincrement, des_id integer, alias text);
create table t_price (id integer primary key autoincrement, name text, type integer, customs_fee numeric, fuel_fee numeric,
  pick_fee numeric, ship_fee numeric, pack_fee numeric, check_fee numeric, other_fee numeric,
  create_user text, create_date text, modify_user text, modify_date text);
create table t_area (id integer primary key autoincrement, price_id integer, area_id integer, name text, status integer,
  charged_mark text, estimated_time text, weight_limit numeric, length_limit numeric, volume_limit numeric,
  description text, discount numeric, volumetric_method integer);
create table t_price_item (id integer primary key autoincrement, price_id integer, area_id integer, cargo_type integer,
  begin_weight numeric, end_weight numeric, price numeric, price_type integer, unit_weight numeric, unit_price numeric,
  modify_user text, modify_date text);
